// Stand-in for the host: the game's skill slots of a character body (the game can't be had here).
using System;
using UnityEngine;

namespace RoR2
{
    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;
    }
}
