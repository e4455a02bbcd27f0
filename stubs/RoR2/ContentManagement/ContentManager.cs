// Stand-in for the host: the game's ContentManager, which collects the content pack providers, runs their loading and fills the catalogs (the game can't be had here).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public static partial class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

        /// <summary>Raised once as the game loads: each subscriber adds its providers.</summary>
        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        private const int MaxLoadFrames = 60 * 120;

        // The game's loading: every provider's static content, then its pack, then its finalize step, each run to the
        // end (frames go on while a step waits); then the packs' content goes into the catalogs.
        internal static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(provider => providers.Add(provider));

            foreach (IContentPackProvider provider in providers)
                RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()), provider);

            var packs = new List<ContentPack>();
            foreach (IContentPackProvider provider in providers)
            {
                var args = new GetContentPackAsyncArgs();
                RunToEnd(provider.GenerateContentPackAsync(args), provider);
                packs.Add(args.output);
            }

            foreach (IContentPackProvider provider in providers)
                RunToEnd(provider.FinalizeAsync(new FinalizeAsyncArgs()), provider);

            BodyCatalog.SetBodyPrefabs(All(packs, p => p.bodyPrefabs));
            MasterCatalog.SetEntries(All(packs, p => p.masterPrefabs));
            SurvivorCatalog.SetSurvivorDefs(All(packs, p => p.survivorDefs));
            BuffCatalog.SetBuffDefs(All(packs, p => p.buffDefs));
            EffectCatalog.Register(All(packs, p => p.effectDefs));
            EntityStateCatalog.Register(All(packs, p => p.entityStateTypes));
        }

        private static T[] All<T>(List<ContentPack> packs, System.Func<ContentPack, NamedAssetCollection<T>> collection)
            => packs.SelectMany(p => collection(p).ToArray()).ToArray();

        // Runs a loading step as the game's loader does: nested steps run in place, any other yield waits one frame.
        private static void RunToEnd(IEnumerator step, IContentPackProvider provider)
        {
            if (step == null) return;
            var stack = new Stack<IEnumerator>();
            stack.Push(step);
            int frames = 0;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                if (++frames > MaxLoadFrames)
                {
                    Debug.LogError("Content pack provider " + provider.identifier + " did not finish loading.");
                    return;
                }
                FrameLoop.Step();
                if (top.Current is Coroutine coroutine)
                    while (!coroutine.m_Done && ++frames <= MaxLoadFrames) FrameLoop.Step();
            }
        }
    }
}
