// Stand-in for the host: the game's Stage, the current level of a run, where the players' bodies spawn (the game can't be had here).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Stage : NetworkBehaviour
    {
        public static Stage instance { get; private set; }

        /// <summary>Whether the players arrive in a survivor pod: the game's first stage only.</summary>
        public bool usePod;

        private void OnEnable() => instance = this;
        private void OnDisable() { if (instance == this) instance = null; }

        /// <summary>The host moves the run on: the stage is left behind, the scene unloads, and the next stage begins with the players respawning.</summary>
        public static Stage AdvanceStage()
        {
            Run.instance.stageClearCount++;
            FrameLoop.UnloadScene();
            return Begin();
        }

        // A new stage of the current run: each player's body spawns, and the local player's camera and HUD open.
        internal static Stage Begin()
        {
            var go = new GameObject("Stage");
            Stage stage = go.AddComponent<Stage>();
            stage.usePod = Run.instance.stageClearCount == 0;
            go.AddComponent<CombatDirector>();
            foreach (CharacterMaster master in Run.instance.playerMasters.ToArray())
                stage.RespawnCharacter(master);
            LocalUser local = LocalUserManager.GetFirstLocalUser();
            if (local != null && local.cachedBody) CameraRigController.Create(local);
            return stage;
        }

        public void RespawnCharacter(CharacterMaster characterMaster)
            => On.RoR2.Stage.CallRespawnCharacter(this, characterMaster, (self, master) => self.RespawnCharacterOrig(master));

        // The body spawns at the stage's spawn point (players side by side), in the body's pod when the stage uses pods.
        private void RespawnCharacterOrig(CharacterMaster characterMaster)
        {
            if (!characterMaster) return;
            int slot = Mathf.Max(0, Run.instance ? Run.instance.playerMasters.IndexOf(characterMaster) : 0);
            Vector3 position = transform.position + Vector3.right * (2f * slot);
            Quaternion rotation = transform.rotation;
            CharacterBody body = characterMaster.SpawnBody(position, rotation);
            if (usePod && body && body.preferredPodPrefab)
                Object.Instantiate(body.preferredPodPrefab, position, rotation);
        }
    }
}
