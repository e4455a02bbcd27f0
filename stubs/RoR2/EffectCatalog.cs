// Stand-in for the host: the game's EffectCatalog, the registry of effect prefabs (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class EffectCatalog
    {
        private static readonly List<EffectDef> entries = new List<EffectDef>();

        // The content loader registers every content pack's effect defs (and the game's own) here; each gets the
        // next index. A prefab already registered keeps its first entry.
        internal static void Register(IEnumerable<EffectDef> effectDefs)
        {
            foreach (EffectDef def in effectDefs)
            {
                if (def == null || !def.prefab || FindEffectIndexFromPrefab(def.prefab) != EffectIndex.Invalid) continue;
                def.index = (EffectIndex)entries.Count;
                entries.Add(def);
            }
        }

        public static EffectIndex FindEffectIndexFromPrefab(GameObject effectPrefab)
        {
            if (!effectPrefab) return EffectIndex.Invalid;
            foreach (EffectDef def in entries)
                if (def.prefab == effectPrefab) return def.index;
            return EffectIndex.Invalid;
        }

        internal static EffectDef GetEffectDef(EffectIndex effectIndex)
            => effectIndex >= 0 && (int)effectIndex < entries.Count ? entries[(int)effectIndex] : null;
    }
}
