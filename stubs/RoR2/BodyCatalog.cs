// Stand-in for the host: the game's catalog of character body prefabs (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = new GameObject[0];

        internal static void SetBodyPrefabs(GameObject[] newBodyPrefabs) => bodyPrefabs = newBodyPrefabs;

        public static GameObject FindBodyPrefab(string bodyName)
        {
            foreach (GameObject prefab in bodyPrefabs)
                if (prefab && prefab.name == bodyName) return prefab;
            return null;
        }
    }
}
