// Stand-in for the host: the game's CharacterSelectController, the lobby's character select screen showing the chosen survivor's display model (the game can't be had here).
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.UI
{
    public partial class CharacterSelectController : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEnable() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDisable() { }

        /// <summary>
        /// The host opens the character select screen with the local player choosing the survivor: the screen is
        /// enabled, then the survivor's display model stands on its pedestal. Starting a run closes it.
        /// </summary>
        public static CharacterSelectController Open(SurvivorDef survivor)
        {
            LocalUser local = LocalUserManager.EnsureFirstLocalUser();
            local.currentNetworkUser.SetSurvivorPreference(survivor);
            CharacterSelectController screen = new GameObject("CharacterSelectUI").AddComponent<CharacterSelectController>();
            var pedestal = new GameObject("SurvivorMannequinSlot");
            if (survivor && survivor.displayPrefab)
                Object.Instantiate(survivor.displayPrefab, pedestal.transform.position, pedestal.transform.rotation, pedestal.transform);
            return screen;
        }
    }
}
