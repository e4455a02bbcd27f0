// Stand-in for the host: the game's skill family, the variants one skill slot can hold (the game can't be had here).
using System;
using UnityEngine;

namespace RoR2.Skills
{
    public partial class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
    }
}
