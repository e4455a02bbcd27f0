// Stand-in for the host: the game's LegacyResourcesAPI, its content by the old resource path (the game can't be had here).
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public static partial class LegacyResourcesAPI
    {
        // As the game does, an old resource path leads to the asset's address in the game's content (the paths the
        // plugins load).
        private static readonly Dictionary<string, string> addresses = new Dictionary<string, string>
        {
            ["Prefabs/CharacterBodies/CommandoBody"] = "RoR2/Base/Commando/CommandoBody.prefab",
        };

        /// <summary>The game's asset at the old path, or null when there is none of that type.</summary>
        public static T Load<T>(string path) where T : UnityEngine.Object
            => addresses.TryGetValue(path, out string address) ? Addressables.LoadAssetAsync<T>(address).Result : null;
    }
}
