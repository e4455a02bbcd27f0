// Stand-in for the host: R2API's PrefabAPI, which copies a prefab into a new one (the game's modding API can't be had here).
using UnityEngine;

namespace R2API
{
    public static partial class PrefabAPI
    {
        /// <summary>A new prefab: a copy of the object, named as given, kept out of the scene (so its behaviours run no messages).</summary>
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
            => Prefabs.Make(g, nameToSet);
    }
}
