/*
 * Throws the masenko projectile once on entry, scaling its damage and speed by the charge handed
 * over from ChargeMasenko, then returns to the main state after 0.35 seconds. The animation, sound
 * and muzzle flash play on every machine, while only the authority fires the projectile. The
 * charge is serialized with the state.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    // The throw. Damage and speed both come from the charge it was held for.
    public class FireMasenko : BaseSkillState
    {
        /// <summary>
        /// Expected to be in 0..1; the damage calculation clamps it explicitly, and Lerp clamps it
        /// for the speed.
        /// </summary>
        public float charge01;

        /// <summary>
        /// This one value sets both the animation playback length and the time before the state
        /// ends.
        /// </summary>
        float duration = 0.35f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", duration, 0.05f);
            Util.PlaySound("Play_mage_m2_shoot", gameObject);

            if (GohanAssets.masenkoMuzzleEffect)
            {
                EffectManager.SimpleMuzzleFlash(GohanAssets.masenkoMuzzleEffect, gameObject, "MuzzleHand", false);
            }

            // Only the authority spawns the projectile, so each throw produces one.
            if (isAuthority) Fire();
        }

        void Fire()
        {
            // Without the projectile prefab nothing is fired, though the animation and effects
            // have already played.
            if (!GohanAssets.masenkoProjectile) return;

            var aimRay = GetAimRay();
            var muzzle = FindModelChild("MuzzleHand");
            // 3x the damage stat at no charge and 9x at full, with speed going from 80 to 140; a
            // charge of 0.5 gives 6x damage at a speed of 110.
            float damageCoefficient = Mathf.Lerp(3f, 9f, Mathf.Clamp01(charge01));
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab  = GohanAssets.masenkoProjectile,
                position          = muzzle ? muzzle.position : aimRay.origin,
                rotation          = Util.QuaternionSafeLookRotation(aimRay.direction),
                owner             = gameObject,
                damage            = damageStat * damageCoefficient,
                force             = 200f,
                crit              = RollCrit(),
                damageColorIndex  = DamageColorIndex.Default,
                speedOverride     = Mathf.Lerp(80f, 140f, charge01)
            });
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The authority leaves after the fixed 0.35 s, whatever the charge.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        // keep the charge across the network so remotes see the right throw
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(charge01);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charge01 = reader.ReadSingle();
        }
    }
}
