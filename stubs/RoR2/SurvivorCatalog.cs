// Stand-in for the host: the game's catalog of survivors, the characters a player can choose (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public static partial class SurvivorCatalog
    {
        private static SurvivorDef[] survivorDefs = new SurvivorDef[0];

        internal static void SetSurvivorDefs(SurvivorDef[] newSurvivorDefs) => survivorDefs = newSurvivorDefs;

        /// <summary>The survivor whose body is the given prefab, or null.</summary>
        public static SurvivorDef FindSurvivorDefFromBody(GameObject bodyPrefab)
        {
            foreach (SurvivorDef def in survivorDefs)
                if (def && bodyPrefab && def.bodyPrefab == bodyPrefab) return def;
            return null;
        }
    }
}
