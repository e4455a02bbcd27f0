// Boots the game once per test process, as the example does; every test runs in this one collection, one at a time.
using System;
using System.Collections.Generic;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class Game
    {
        /// <summary>What the host printed while the game booted: the loader's and the plugins' start.</summary>
        public static readonly List<string> BootLog = new List<string>();

        public Game()
        {
            if (BootLog.Count > 0) return;
            Host.Printed += BootLog.Add;
            Host.Boot();
            Host.Printed -= BootLog.Add;
        }

        /// <summary>Plays the words as one game and returns what the host printed.</summary>
        public static List<string> Play(params string[] words) => Capture(() => Host.Play(words));

        /// <summary>Runs the action and returns what the host printed meanwhile.</summary>
        public static List<string> Capture(Action action)
        {
            var lines = new List<string>();
            Action<string> add = lines.Add;
            Host.Printed += add;
            try
            {
                action();
            }
            finally
            {
                Host.Printed -= add;
            }
            return lines;
        }
    }

    [CollectionDefinition("Game")]
    public sealed class GameCollection : ICollectionFixture<Game> { }
}
