// Stand-in for the host: the game's catalog of character master prefabs (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public static partial class MasterCatalog
    {
        private static GameObject[] masterPrefabs = new GameObject[0];

        internal static void SetEntries(GameObject[] newMasterPrefabs) => masterPrefabs = newMasterPrefabs;

        public static GameObject FindMasterPrefab(string name)
        {
            foreach (GameObject prefab in masterPrefabs)
                if (prefab && prefab.name == name) return prefab;
            return null;
        }
    }
}
