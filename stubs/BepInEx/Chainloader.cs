// Stand-in for the host: BepInEx's chainloader, which finds the plugins under BepInEx/plugins and starts them in dependency order (the mod loader can't be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }
        internal static PluginInfo Loading;
        static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        /// <summary>The host calls this once: every plugin dll under gameRoot/BepInEx/plugins is loaded and started.</summary>
        public static void Start(string gameRoot)
        {
            Paths.GameRootPath = gameRoot;
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);
            // The game's own assemblies that plugins name (e.g. "Unity.Addressables" in a type name) are this stand-in.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new AssemblyName(args.Name).Name.StartsWith("Unity.") ? typeof(Chainloader).Assembly : null;
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                string path = Directory.EnumerateFiles(Paths.PluginPath, name.Name + ".dll", SearchOption.AllDirectories).FirstOrDefault();
                return path == null ? null : context.LoadFromAssemblyPath(path);
            };
            var found = new List<PluginInfo>();
            foreach (string file in Directory.EnumerateFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                Type[] types;
                try
                {
                    types = AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.GetFullPath(file)).GetTypes();
                }
                catch (Exception e) when (e is BadImageFormatException || e is ReflectionTypeLoadException || e is FileLoadException)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    var metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata == null || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                    found.Add(new PluginInfo
                    {
                        Metadata = metadata,
                        Dependencies = type.GetCustomAttributes<BepInDependency>().ToArray(),
                        PluginType = type,
                        Location = Path.GetFullPath(file),
                    });
                }
            }
            log.LogInfo($"{found.Count} plugins to load");
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            // Here two plugins with the same GUID make ToDictionary throw; BepInEx instead loads
            // only the newest version and skips the others with a warning.
            var byGuid = found.ToDictionary(p => p.Metadata.GUID);
            var done = new HashSet<string>();
            var loaded = new HashSet<string>();
            void Visit(PluginInfo info)
            {
                if (!done.Add(info.Metadata.GUID)) return;
                foreach (var dependency in info.Dependencies)
                    if (byGuid.TryGetValue(dependency.DependencyGUID, out var other)) Visit(other);
                // This stub checks only that a hard dependency loaded; BepInEx also refuses a
                // plugin whose dependency is older than the MinimumVersion it names.
                var missing = info.Dependencies
                    .Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 && !loaded.Contains(d.DependencyGUID))
                    .Select(d => d.DependencyGUID).ToArray();
                if (missing.Length > 0)
                {
                    log.LogError($"Could not load [{info}] because it has missing dependencies: {string.Join(", ", missing)}");
                    return;
                }
                log.LogInfo($"Loading [{info}]");
                try
                {
                    PluginInfos[info.Metadata.GUID] = info;
                    Loading = info;
                    info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(info.PluginType);
                    loaded.Add(info.Metadata.GUID);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(info.Metadata.GUID);
                    log.LogError($"Error loading [{info}]: {e}");
                }
                finally
                {
                    Loading = null;
                }
            }
            foreach (var info in found) Visit(info);
            log.LogMessage("Chainloader startup complete");
        }
    }
}
