// Stand-in for the host: the game's Run, one game from its first stage on, with a master for each player (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }

        /// <summary>How many stages the players have left behind: 0 on the first stage.</summary>
        public int stageClearCount { get; internal set; }

        // The players' masters, in the order the players joined; kept across stages.
        internal readonly List<CharacterMaster> playerMasters = new List<CharacterMaster>();

        private void OnEnable() => instance = this;
        private void OnDisable() { if (instance == this) instance = null; }

        /// <summary>
        /// The host starts a run: any run before it ends, the scene (the lobby) unloads, each player gets a master
        /// for the survivor they chose (the local player the given one), and the first stage begins.
        /// </summary>
        public static Run StartRun(SurvivorDef survivor)
        {
            LocalUser local = LocalUserManager.EnsureFirstLocalUser();
            if (survivor) local.currentNetworkUser.SetSurvivorPreference(survivor);

            if (instance)
            {
                foreach (CharacterMaster master in instance.playerMasters)
                    if (master) Object.DestroyImmediate(master.gameObject);
                Object.DestroyImmediate(instance.gameObject);
            }
            FrameLoop.UnloadScene();

            var go = new GameObject("Run");
            Object.DontDestroyOnLoad(go);
            Run run = go.AddComponent<Run>();
            foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
                run.playerMasters.Add(CreatePlayerMaster(user));
            Stage.Begin();
            return run;
        }

        // A player's master, as the game's player master prefab has it, spawning the body of the chosen survivor.
        private static CharacterMaster CreatePlayerMaster(NetworkUser user)
        {
            var go = new GameObject("PlayerMaster");
            Object.DontDestroyOnLoad(go);
            go.AddComponent<Inventory>();
            CharacterMaster master = go.AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            SurvivorDef survivor = user.GetSurvivorPreference();
            master.bodyPrefab = survivor ? survivor.bodyPrefab : null;
            go.AddComponent<PlayerCharacterMasterController>().networkUser = user;
            user.master = master;
            return master;
        }
    }
}
