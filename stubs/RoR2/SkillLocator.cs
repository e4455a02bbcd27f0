// Stand-in for the host: the game's skill slots of a character body (the game can't be had here).
using System;
using UnityEngine;

namespace RoR2
{
    public partial class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        /// <summary>
        /// Read afresh from the components on each use here, so skills added later show up; the
        /// game gathers them once in Awake.
        /// </summary>
        internal GenericSkill[] allSkills => GetComponents<GenericSkill>();

        internal GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        internal SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }
}
