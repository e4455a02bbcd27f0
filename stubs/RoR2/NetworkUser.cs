// Stand-in for the host: the game's NetworkUser, a player in the game over the network (the game can't be had here).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> instancesList = new List<NetworkUser>();
        internal static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = instancesList.AsReadOnly();

        private SurvivorDef survivorPreference;

        /// <summary>This player's master in the current run.</summary>
        internal CharacterMaster master;

        public SurvivorDef GetSurvivorPreference() => survivorPreference;

        internal void SetSurvivorPreference(SurvivorDef survivor) => survivorPreference = survivor;

        internal CharacterBody GetCurrentBody() => master ? master.GetBody() : null;

        /// <summary>
        /// The host has a player join over a client connection (the server's end of it, e.g. a connection from
        /// NetworkServer.AddRemoteClient), choosing the survivor; the player gets a master when the next run starts.
        /// </summary>
        public static NetworkUser Join(NetworkConnection connectionToClient, SurvivorDef survivor)
        {
            LocalUserManager.EnsureFirstLocalUser();
            NetworkUser user = Create(connectionToClient);
            user.SetSurvivorPreference(survivor);
            return user;
        }

        // The player object of a connection, kept across stages as the game's network users are.
        internal static NetworkUser Create(NetworkConnection connectionToClient)
        {
            var go = new GameObject("NetworkUser");
            Object.DontDestroyOnLoad(go);
            NetworkUser user = go.AddComponent<NetworkUser>();
            NetworkServer.AddPlayerForConnection(connectionToClient, go, 0);
            return user;
        }

        private void OnEnable() => instancesList.Add(this);
        private void OnDisable() => instancesList.Remove(this);
    }
}
