/*
 * Implements a charged ray skill: a charge phase, a zero-damage probe along the aim, and a delayed
 * explosion where the probe stops. OnEnter scales the charge and total times by attack speed,
 * plays the animation, slows walking and starts a charge glow and palm light. Update ramps those
 * visuals until Fire. FixedUpdate runs Fire at fireTime on every instance and Blast at blastAt on
 * the authority only. Fire times the delay so the blast lands as the beam effect arrives. OnExit
 * detonates any pending blast.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;
using EvriNia.Modules;
using EvriNia.Survivors.Gohan.Components;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    public class SuperExplosiveRay : BaseSkillState
    {
        /// <summary>
        /// Clip length and the time of the firing frame in the clip, in seconds.
        /// </summary>
        private const float ClipLength = 2.2166667f, ClipFireAt = 0.76666665f;
        private float fireTime, duration;
        private bool fired, blasted;
        private float blastAt;
        private Vector3 blastPoint, aimDirection;
        private Transform muzzle;
        private BeamCharge chargeGlow;
        private Light palmLight;

        public override void OnEnter()
        {
            base.OnEnter();

            // Attack speed below 1 is treated as 1, so the skill only gets faster.
            float atk = Mathf.Max(1f, attackSpeedStat);
            // For example, at attack speed 1 it fires at 0.5 s and ends at 1.05 s. At attack speed
            // 3 it fires at 0.25 s and ends at 0.6 s, because of the floors.
            fireTime = Mathf.Max(0.25f, 0.5f / atk);
            duration = Mathf.Max(fireTime + 0.35f, 1.05f / atk);
            // The clip's total duration is chosen so its firing frame lands on fireTime. At 0.5 s
            // the whole clip spans about 1.45 s.
            PlayCrossfade("FullBody, Override", "ExplosiveRay", "Ray.playbackRate", ClipLength * fireTime / ClipFireAt, 0.08f);
            // Clearing the gesture layer lets the full-body pose show alone.
            PlayCrossfade("Gesture, Override", "Empty", 0.08f);
            StartAimMode(duration + 0.5f, false);
            if (characterMotor) characterMotor.walkSpeedPenaltyCoefficient = 0.35f;

            muzzle = FindModelChild("MuzzleHand");
            chargeGlow = GohanBeamFX.BeginCharge(muzzle, characterBody.corePosition, true);

            var pl = new GameObject("GohanRayPalmLight");
            pl.transform.position = muzzle ? muzzle.position : characterBody.corePosition;
            palmLight = pl.AddComponent<Light>();
            palmLight.type = LightType.Point;
            palmLight.color = GohanBeamFX.Gold;
            palmLight.range = 5f;
            palmLight.intensity = 0f;
            SZRayStart();
        }

        public override void Update()
        {
            base.Update();
            if (fired) return;
            float t = Mathf.Clamp01(age / fireTime);
            if (chargeGlow) chargeGlow.SetLevel(Mathf.SmoothStep(0f, 1f, t));
            if (palmLight)
            {
                palmLight.transform.position = muzzle ? muzzle.position : characterBody.corePosition;
                // Brightness climbs to 3.5 with a flicker of up to ±0.4, both scaled by charge
                // progress.
                palmLight.intensity = 3.5f * t + Mathf.Sin(age * 35f) * 0.4f * t;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Until 0.2 s after firing, airborne falling speed is capped at 2, which slows the
            // fall during the charge.
            if (characterMotor && !characterMotor.isGrounded && fixedAge < fireTime + 0.2f && characterMotor.velocity.y < -2f)
                characterMotor.velocity = new Vector3(characterMotor.velocity.x, -2f, characterMotor.velocity.z);

            // Fire runs on every instance for the visuals and sound. Only the authority goes on to
            // aim and later blast.
            if (!fired && fixedAge >= fireTime) Fire();
            if (isAuthority && fired && !blasted && fixedAge >= blastAt) Blast();
            // A state that has fired waits for its blast before leaving. The duration set in Fire
            // already covers blastAt.
            if (isAuthority && fixedAge >= duration && (blasted || !fired)) outer.SetNextStateToMain();
        }

        private void Fire()
        {
            fired = true;
            if (chargeGlow) chargeGlow.Release(true);
            chargeGlow = null;
            if (palmLight) Destroy(palmLight.gameObject);
            if (characterMotor) characterMotor.walkSpeedPenaltyCoefficient = 1f;
            SZRayFire();

            if (!isAuthority) return;
            Ray aim = GetAimRay();
            aimDirection = aim.direction;
            Vector3 from = muzzle ? muzzle.position : aim.origin;
            const float maxDist = 160f;
            Vector3 end = aim.origin + aim.direction * maxDist;
            bool hitSomething = false;

            // A damage-free probe, 1.2 units wide, up to 160 units, stopped by world geometry. It
            // only finds where the ray ends.
            new BulletAttack
            {
                owner = gameObject, weapon = gameObject,
                origin = aim.origin, aimVector = aim.direction,
                minSpread = 0f, maxSpread = 0f, bulletCount = 1u,
                damage = 0f, procCoefficient = 0f, force = 0f,
                radius = 1.2f, maxDistance = maxDist,
                smartCollision = true, stopperMask = LayerIndex.world.mask,
                tracerEffectPrefab = null, hitEffectPrefab = null,
                hitCallback = delegate (BulletAttack bullet, ref BulletAttack.BulletHit hit)
                {
                    // Teammates' hurt boxes never set the end point. The first other hit does, and
                    // with no hit the end stays 160 units along the aim.
                    if (hit.hitHurtBox && hit.hitHurtBox.teamIndex == teamComponent.teamIndex) return true;
                    if (!hitSomething) { hitSomething = true; end = hit.point; }
                    return false;
                }
            }.Fire();

            // end has been updated by the callback during Fire above.
            blastPoint = end;
            float beamDist = Vector3.Distance(from, end);
            // Travel time assumes 260 units per second. For example, 52 units gives 0.2 s, and 160
            // units gives 0.615 s, clamped to 0.6.
            float delay = Mathf.Clamp(beamDist / 260f, 0.05f, 0.6f);
            blastAt = fixedAge + delay;
            duration = Mathf.Max(duration, blastAt + 0.05f);

            if (GohanAssets.rayFireEffect)
                EffectManager.SpawnEffect(GohanAssets.rayFireEffect, new EffectData
                {
                    start = from, origin = end, scale = delay, rootObject = gameObject
                }, true);

            AddRecoil(-2f, -3f, -1f, 1f);
            characterBody.AddSpreadBloom(1.5f);
        }

        private void Blast()
        {
            blasted = true;

            const float blastRadius = 12f;
            // Full damage across the 12-unit radius because falloff is off: 12 times the damage
            // stat, plus an upward push.
            new BlastAttack
            {
                attacker = gameObject, inflictor = gameObject, teamIndex = GetTeam(), position = blastPoint,
                radius = blastRadius, falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damageStat * 12f, baseForce = 2500f, bonusForce = Vector3.up * 1200f,
                procCoefficient = 1f, crit = RollCrit(), damageType = DamageTypeCombo.GenericSecondary,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            if (GohanAssets.rayBlastEffect)
                EffectManager.SpawnEffect(GohanAssets.rayBlastEffect, new EffectData
                {
                    origin = blastPoint, scale = blastRadius
                }, true);

            Wave wave = new Wave { amplitude = 5f, frequency = 22f, cycleOffset = 0f };
            // The shake reaches four blast radii, which is 48 units.
            ShakeEmitter.CreateSimpleShakeEmitter(blastPoint, wave, 0.4f, blastRadius * 4f, true);
            SZRayBoom();
            Log.Info($"[GohanRay] blast at {Vector3.Distance(blastPoint, characterBody.corePosition):0}m");
        }

        public override void OnExit()
        {
            // An interrupted state that has already fired still detonates, so the shot is not
            // lost.
            if (isAuthority && fired && !blasted) Blast();
            if (chargeGlow) chargeGlow.Release(false);
            if (palmLight) Destroy(palmLight.gameObject);
            if (characterMotor) characterMotor.walkSpeedPenaltyCoefficient = 1f;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
            => fired ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SZRayStart() { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SZRayFire() { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SZRayBoom() { }
    }
}
