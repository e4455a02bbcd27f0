// Stand-in for the host: the game's OverlapAttack, a melee hit on what is inside a hit box group (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    // Each Fire hits the enemy hurtboxes touching any of the group's boxes (each hit box's transform: its
    // position, rotation and lossyScale as the box), each victim once per attack.
    public partial class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public float damage = 1f;
        public float procCoefficient = 1f;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public Vector3 forceVector;
        public float pushAwayForce;
        public HitBoxGroup hitBoxGroup;
        public GameObject hitEffectPrefab;

        private readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();

        // True when this call hit something; the hurtboxes hit are added to hitResults.
        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            var boxes = new List<Transform>();
            foreach (HitBox hitBox in hitBoxGroup.hitBoxes)
                if (hitBox && hitBox.isActiveAndEnabled) boxes.Add(hitBox.transform);
            if (boxes.Count == 0) return false;

            Vector3 attackPosition = Vector3.zero;
            foreach (Transform box in boxes) attackPosition += box.position;
            attackPosition /= boxes.Count;

            var hits = new List<HurtBox>();
            foreach (HurtBox hurtBox in HitTargets.Live())
            {
                HealthComponent victim = hurtBox.healthComponent;
                if (ignoredHealthComponentList.Contains(victim) || !HitTargets.IsEnemy(hurtBox, teamIndex)
                    || !HitTargets.PassesAttackerFilter(hurtBox, attacker, attackerFiltering)) continue;
                Vector3 position = hurtBox.transform.position;
                float radius = HitTargets.Radius(hurtBox);
                foreach (Transform box in boxes)
                {
                    if (!HitTargets.BallTouchesBox(position, radius, box.position, box.rotation, box.lossyScale)) continue;
                    ignoredHealthComponentList.Add(victim);
                    hits.Add(hurtBox);
                    break;
                }
            }

            foreach (HurtBox hurtBox in hits)
            {
                Vector3 position = hurtBox.transform.position;
                Vector3 normal = (position - attackPosition).normalized;
                EffectManager.SimpleImpactEffect(hitEffectPrefab, position, normal, true);
                hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    position = position,
                    force = forceVector + pushAwayForce * normal,
                    procCoefficient = procCoefficient,
                    damageType = damageType
                });
                hitResults?.Add(hurtBox);
            }
            return hits.Count > 0;
        }
    }
}
