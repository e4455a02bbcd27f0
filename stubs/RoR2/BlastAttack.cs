// Stand-in for the host: the game's BlastAttack, damage to everything within a radius (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    // Fire hits each enemy entity with a hurtbox within radius of position once, at its nearest hurtbox. The
    // falloff scales damage and force by distance: None keeps all, Linear fades to nothing at the edge,
    // SweetSpot keeps all in the inner half and a quarter beyond it.
    public partial class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot
        }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public float procCoefficient = 1f;
        public bool crit;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;
        public EffectIndex impactEffect = EffectIndex.Invalid;

        public Result Fire()
        {
            // the nearest hurtbox of each entity in range
            var nearest = new Dictionary<HealthComponent, (HurtBox box, float distance)>();
            foreach (HurtBox hurtBox in HitTargets.Live())
            {
                if (!HitTargets.IsEnemy(hurtBox, teamIndex) || !HitTargets.PassesAttackerFilter(hurtBox, attacker, attackerFiltering)) continue;
                float distance = Mathf.Max(0f, Vector3.Distance(position, hurtBox.transform.position) - HitTargets.Radius(hurtBox));
                if (distance > radius) continue;
                HealthComponent victim = hurtBox.healthComponent;
                if (!nearest.TryGetValue(victim, out var best) || distance < best.distance) nearest[victim] = (hurtBox, distance);
            }

            foreach (var pair in nearest)
            {
                HurtBox hurtBox = pair.Value.box;
                Vector3 hitPosition = hurtBox.transform.position;
                float falloff = Falloff(pair.Value.distance);
                Vector3 away = (hitPosition - position).normalized;
                if (impactEffect != EffectIndex.Invalid)
                    EffectManager.SpawnEffect(impactEffect, new EffectData { origin = hitPosition, rotation = Util.QuaternionSafeLookRotation(away) }, true);
                pair.Key.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = hitPosition,
                    force = (away * baseForce + bonusForce) * falloff,
                    procCoefficient = procCoefficient,
                    damageType = damageType
                });
            }
            return new Result { hitCount = nearest.Count };
        }

        private float Falloff(float distance)
        {
            switch (falloffModel)
            {
                case FalloffModel.Linear: return radius > 0f ? 1f - Mathf.Clamp01(distance / radius) : 1f;
                case FalloffModel.SweetSpot: return distance > radius * 0.5f ? 0.25f : 1f;
                default: return 1f;
            }
        }
    }
}
