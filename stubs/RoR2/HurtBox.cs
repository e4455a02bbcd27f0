// Stand-in for the host: the game's HurtBox, a part of a body that attacks can hit, and the list of live ones that attacks search (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class HurtBox : MonoBehaviour
    {
        private static readonly List<HurtBox> live = new List<HurtBox>();

        // Every enabled hurtbox in the scene, for the attacks' searches.
        internal static IReadOnlyList<HurtBox> all => live;

        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public short indexInGroup = -1;
        public bool isBullseye;
        public DamageModifier damageModifier;

        public enum DamageModifier
        {
            Normal,
            SniperTarget,
            Weak,
            Barrier,
        }

        public TeamIndex teamIndex
        {
            get
            {
                TeamComponent team = healthComponent ? healthComponent.GetComponent<TeamComponent>() : null;
                return team ? team.teamIndex : TeamIndex.None;
            }
        }

        // A hurtbox under a body's model belongs to that body when the prefab did not say.
        private void Awake()
        {
            if (!healthComponent) healthComponent = GetComponentInParent<HealthComponent>();
        }

        private void OnEnable() => live.Add(this);
        private void OnDisable() => Object.RemoveRef(live, this);
    }
}
