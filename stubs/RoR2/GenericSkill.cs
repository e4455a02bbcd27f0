// Stand-in for the host: the game's skill slot, which holds a skill family and its chosen variant (the game can't be had here).
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        [SerializeField]
        private SkillFamily _skillFamily;

        public SkillFamily skillFamily
        {
            get => _skillFamily;
            set => _skillFamily = value;
        }
    }
}
