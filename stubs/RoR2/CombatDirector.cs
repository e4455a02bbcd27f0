// Stand-in for the host: the game's CombatDirector, which spends credits on enemy spawns during a stage; here it spawns nothing, enemies stand where the host puts them (the game can't be had here).
using System.Collections.Generic;

namespace RoR2
{
    public partial class CombatDirector : UnityEngine.MonoBehaviour
    {
        /// <summary>The directors enabled in the scene.</summary>
        public static readonly List<CombatDirector> instancesList = new List<CombatDirector>();

        private void OnEnable() => instancesList.Add(this);
        private void OnDisable() => instancesList.Remove(this);
    }
}
