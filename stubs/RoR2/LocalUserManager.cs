// Stand-in for the host: the game's LocalUserManager, the players at this machine (the game can't be had here).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static partial class LocalUserManager
    {
        private static readonly List<LocalUser> localUsersList = new List<LocalUser>();

        /// <summary>The first player at this machine, or null before one has signed in.</summary>
        public static LocalUser GetFirstLocalUser() => localUsersList.Count > 0 ? localUsersList[0] : null;

        // The player at this machine, signed in on first need, with its network user in the game: the game is
        // hosted here (the server and this player's own client) once a player is in it.
        internal static LocalUser EnsureFirstLocalUser()
        {
            if (localUsersList.Count == 0) localUsersList.Add(new LocalUser());
            LocalUser user = localUsersList[0];
            if (!NetworkServer.active)
            {
                // A new session: the players of one before it are gone.
                foreach (NetworkUser stale in NetworkUser.readOnlyInstancesList.ToArray()) Object.DestroyImmediate(stale.gameObject);
                NetworkServer.StartHost();
            }
            if (!user.currentNetworkUser) user.currentNetworkUser = NetworkUser.Create(NetworkServer.connections[0]);
            return user;
        }
    }
}
