// Boots the game once per test process, as the example does; every test runs in this one collection, one at a time.
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class Game
    {
        public Game() => Host.Boot();
    }

    [CollectionDefinition("Game")]
    public sealed class GameCollection : ICollectionFixture<Game> { }
}
