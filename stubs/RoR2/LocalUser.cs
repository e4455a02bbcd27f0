// Stand-in for the host: the game's LocalUser, a player at this machine (the game can't be had here).
namespace RoR2
{
    public partial class LocalUser
    {
        /// <summary>This player's user in the game (its survivor choice and its master).</summary>
        public NetworkUser currentNetworkUser { get; internal set; }

        public CharacterMaster cachedMaster => currentNetworkUser ? currentNetworkUser.master : null;

        /// <summary>This player's current body, or null while it has none.</summary>
        public CharacterBody cachedBody => currentNetworkUser ? currentNetworkUser.GetCurrentBody() : null;
    }
}
