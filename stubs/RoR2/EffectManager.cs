// Stand-in for the host: the game's EffectManager, which spawns registered effect prefabs (the game can't be had here).
using System;
using UnityEngine;

namespace RoR2
{
    // An effect is instantiated at data.origin and data.rotation, and its EffectComponent gets its own copy of
    // the data before the effect's Start. Every peer shares this one world, so transmit changes nothing.
    public static partial class EffectManager
    {
        // Raised for every effect spawned: its catalog entry and the data (the host prints it).
        internal static event Action<EffectDef, EffectData> EffectSpawned;

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            EffectIndex index = EffectCatalog.FindEffectIndexFromPrefab(effectPrefab);
            if (index == EffectIndex.Invalid)
            {
                if (effectPrefab) Debug.LogError("Unable to SpawnEffect from prefab named '" + effectPrefab.name + "'");
                return;
            }
            SpawnEffect(index, effectData, transmit);
        }

        public static void SpawnEffect(EffectIndex effectIndex, EffectData effectData, bool transmit)
        {
            EffectDef def = EffectCatalog.GetEffectDef(effectIndex);
            if (def == null || !def.prefab || effectData == null) return;
            GameObject effect = UnityEngine.Object.Instantiate(def.prefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component) component.effectData = effectData.Clone();
            EffectSpawned?.Invoke(def, effectData);
        }

        // The effect at the muzzle child of the object's model, tied to that object.
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!obj) return;
            ModelLocator modelLocator = obj.GetComponent<ModelLocator>();
            Transform model = modelLocator ? modelLocator.modelTransform : null;
            ChildLocator childLocator = model ? model.GetComponent<ChildLocator>() : null;
            Transform muzzle = childLocator ? childLocator.FindChild(muzzleName) : null;
            if (!muzzle) return;
            SpawnEffect(effectPrefab, new EffectData { origin = muzzle.position, rootObject = obj }, transmit);
        }

        // The effect at a hit point, facing along the hit's normal.
        internal static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
        {
            if (!effectPrefab) return;
            Quaternion rotation = normal == Vector3.zero ? Quaternion.identity : Util.QuaternionSafeLookRotation(normal);
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = rotation }, transmit);
        }
    }
}
