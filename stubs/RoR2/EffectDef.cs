// Stand-in for the host: the game's EffectDef, an effect prefab registered in the effect catalog (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class EffectDef
    {
        public EffectDef() { }

        public EffectDef(GameObject effectPrefab)
        {
            prefab = effectPrefab;
        }

        public GameObject prefab { get; set; }
        public EffectIndex index { get; internal set; } = EffectIndex.Invalid;
    }
}
