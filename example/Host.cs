// The host's part: lays out the game folder, has the loader start the plugins, loads the game's content, and plays a run from words.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using RoR2;

namespace Example
{
    public static class Host
    {
        /// <summary>Every line the host prints: the loader's and plugins' log lines and what happens in a run.</summary>
        public static event Action<string> Printed = Console.WriteLine;

        public static string GameFolder => Path.Combine(AppContext.BaseDirectory, "Game");

        private static bool booted;

        public static void Print(string line) => Printed?.Invoke(line);

        /// <summary>Copies each plugin with its files to BepInEx/plugins/&lt;assembly&gt;/; the config folder and what the user put in it stay.</summary>
        public static void LayOut(string gameFolder)
        {
            string plugins = Path.Combine(gameFolder, "BepInEx", "plugins");
            if (Directory.Exists(plugins)) Directory.Delete(plugins, true);
            string built = Path.Combine(AppContext.BaseDirectory, "plugins");
            foreach (string file in Directory.EnumerateFiles(built, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(plugins, Path.GetRelativePath(built, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            Directory.CreateDirectory(Path.Combine(gameFolder, "BepInEx", "config"));
        }

        /// <summary>Once a process: the game folder is laid out, the loader starts the plugins, and the game's content loads.</summary>
        public static void Boot()
        {
            if (booted) return;
            booted = true;
            ManualLogSource.LineLogged -= Console.WriteLine;
            ManualLogSource.LineLogged += Print;
            LayOut(GameFolder);
            Chainloader.Start(GameFolder);
            RoR2Application.LoadGame();
        }

        /// <summary>Plays the words in order, one game.</summary>
        public static void Play(IEnumerable<string> words)
        {
            Boot();
            foreach (string word in words)
            {
                string[] parts = word.Split(':');
                switch (parts[0])
                {
                    default:
                        throw new ArgumentException("Unknown word: " + word);
                }
            }
        }
    }
}
