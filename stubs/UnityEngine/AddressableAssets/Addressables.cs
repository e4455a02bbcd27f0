// Stand-in for the host: Unity's Addressables, the game's content by address, loaded at once from what the host registered (the engine can't be had here).
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        /// <summary>For the host's stand-in of the game's content: the asset at that address.</summary>
        internal static void Register(string key, Object asset) => registry[key] = asset;

        /// <summary>A handle that is already done: Succeeded with the asset registered under the key, or
        /// Failed (Result null) when none of that type is.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string address = key as string ?? key?.ToString() ?? "";
            if (registry.TryGetValue(address, out Object asset) && asset is TObject result)
                return new AsyncOperationHandle<TObject>(AsyncOperationStatus.Succeeded, result, null);
            var error = new Exception("InvalidKeyException: No Location found for Key=" + address + ", Type=" + typeof(TObject));
            return new AsyncOperationHandle<TObject>(AsyncOperationStatus.Failed, default, error);
        }
    }
}
