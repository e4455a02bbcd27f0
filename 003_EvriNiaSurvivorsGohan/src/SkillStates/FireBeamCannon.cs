/*
 * Fires one charge-scaled beam. Entry plays the release animation, the procedural motion, a screen
 * shake and a hand burst on every machine, while only the authority runs Fire. Fire sends a
 * zero-spread, thick bullet whose hit callback counts each target once, then raycasts against
 * world geometry to place the beam and line effects and, where the ray hits, a smaller blast. The
 * static pierced set is in use only during one bullet.Fire call and is emptied before and after
 * it, and charge travels with the state's serialized data.
 */
using EntityStates;
using EvriNia.Survivors.Gohan.Components;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    // A straight beam that pierces everything in a line, and blasts where it meets geometry.
    public class FireBeamCannon : BaseSkillState
    {
        /// <summary>
        /// Set by the charge state, which passes 1. The Lerp calls below clamp it to 0..1, but the
        /// linear terms such as duration, shake and recoil do not.
        /// </summary>
        public float charge;

        // targets already hit this shot; several hurt boxes can belong to one target
        static readonly HashSet<HealthComponent> pierced = new HashSet<HealthComponent>();

        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // 0.6 s at no charge and 0.9 s at full charge; the same value sets the animation rate
            // and the motion component's timing.
            duration = 0.6f + 0.3f * charge;

            // one-shot on FullBody from the aim pose
            PlayCrossfade("FullBody, Override", "BeamFire", "BeamFire.playbackRate", duration, 0.07f);

            var modelTransform = GetModelTransform();
            var motion = modelTransform ? modelTransform.GetComponent<GohanProceduralMotion>() : null;
            if (motion) motion.BeamFired(charge, duration, GetAimRay().direction);

            // the screen kick
            var wave = new Wave { amplitude = 3f + 6f * charge, frequency = 28f, cycleOffset = 0f };
            // The shake lasts 0.35 s at no charge and 0.7 s at full, with its amplitude going from
            // 3 to 9.
            ShakeEmitter.CreateSimpleShakeEmitter(characterBody.corePosition, wave, 0.35f + 0.35f * charge, 40f, true);

            // The detonation throws its own bolts off the hand, so the release reads as a
            // burst instead of the shot alone.
            var handPos = FindModelChild("MuzzleHand");
            Vector3 detonation = handPos ? handPos.position : characterBody.corePosition;
            Ray launchRay = GetAimRay();
            // Four bolts are thrown along the aim direction, sized 1.1 up to 2.2 with charge.
            GohanSZBoltBurst.Create(detonation, launchRay.direction, 1.1f + 1.1f * charge, 4);

            // Damage comes only from the authority; the visuals above play on every machine.
            if (isAuthority) Fire();
        }

        void Fire()
        {
            Ray aim = GetAimRay();
            Transform hand = FindModelChild("MuzzleHand");
            // 10x the damage stat at charge 0 and 22x at 1, so a charge of 0.5 gives 16x.
            float damageCoefficient = Mathf.Lerp(10f, 22f, charge);
            bool crit = RollCrit();

            // leaves the open palm, not the side of the body
            var bullet = new BulletAttack
            {
                owner     = gameObject,
                weapon    = gameObject,
                origin    = hand ? hand.position : aim.origin,
                aimVector = aim.direction,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage    = damageStat * damageCoefficient,
                procCoefficient = 1f,
                force     = 400f + 1600f * charge,
                tracerEffectPrefab = null,
                hitEffectPrefab = GohanAssets.hitEffect,
                isCrit    = crit,
                HitEffectNormal = true,
                radius    = Mathf.Lerp(1.4f, 2.8f, charge),
                maxDistance = 320f,
                smartCollision = true,
                stopperMask = LayerIndex.world.mask,
                falloffModel = BulletAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericSpecial,
                muzzleName = "MuzzleHand",
                hitCallback = Pierce
            };
            // Cleared before firing so that targets from a previous shot cannot block hits, and
            // cleared after so that the static set holds no references between shots.
            pierced.Clear();
            bullet.Fire();
            pierced.Clear();

            // the beam visual stops where the world does, so no beam passes through collision geometry
            Vector3 start = bullet.origin;
            Vector3 end = start + aim.direction * 320f;
            // Uses the bullet's 320-unit reach and the world mask it stops on, and ignores
            // triggers, so the visuals end at the first solid surface along the aim.
            bool stoppedByGeometry = Physics.Raycast(start, aim.direction, out var geometryHit,
                320f, (int)LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            if (stoppedByGeometry) end = geometryHit.point;

            if (GohanAssets.beamFireEffect)
            {
                // The scale carries the charge plus 2 when geometry was hit, so a charge of 0.5
                // becomes 2.5.
                EffectManager.SpawnEffect(GohanAssets.beamFireEffect, new EffectData
                {
                    origin = end,
                    start = start,
                    scale = charge + (stoppedByGeometry ? 2f : 0f),
                    rootObject = gameObject
                }, true);
            }

            // The arcing line makes the blast read first; it stops where the beam stopped,
            // so it never runs on into a wall.
            if (GohanAssets.boltLineEffect)
            {
                // The line is capped at 30 units at no charge up to 50 at full, and it is never
                // longer than the beam itself.
                float lineLength = Mathf.Min(Vector3.Distance(start, end), 30f + 20f * charge);
                EffectManager.SpawnEffect(GohanAssets.boltLineEffect, new EffectData
                {
                    start = start,
                    origin = start + aim.direction * lineLength,
                    scale = charge
                }, true);
            }

            // blast where the beam met geometry
            if (stoppedByGeometry)
            {
                float radius = Mathf.Lerp(5f, 10f, charge);
                // The blast radius runs from 5 to 10 with charge. It deals a quarter of the beam's
                // damage at half the proc coefficient, and it reuses the beam's crit roll.
                new BlastAttack
                {
                    attacker = gameObject, inflictor = gameObject, teamIndex = GetTeam(),
                    position = end, radius = radius, falloffModel = BlastAttack.FalloffModel.SweetSpot,
                    baseDamage = damageStat * damageCoefficient * 0.25f, baseForce = 1500f,
                    procCoefficient = 0.5f, crit = crit, damageType = DamageType.Generic,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();

                if (GohanAssets.rushBurstEffect)
                {
                    EffectManager.SpawnEffect(GohanAssets.rushBurstEffect, new EffectData
                    {
                        origin = end, scale = radius
                    }, true);
                }
            }

            // a big release kicks him up and back a touch
            AddRecoil(-3f * 1f - 5f * charge, -4f * 1f - 6f * charge, -1f, 1f);
            // Only while airborne does the motor get a push opposite the aim, from 4 units at no
            // charge up to 14 at full.
            if (characterMotor && !characterMotor.isGrounded)
            {
                characterMotor.velocity -= aim.direction * (4f + 10f * charge);
            }
        }

        // Each target is hit once per shot; bosses and champions take a little more.
        static bool Pierce(BulletAttack bullet, ref BulletAttack.BulletHit hitInfo)
        {
            HurtBox hurtBox = hitInfo.hitHurtBox;
            // A repeat hit on the same health component returns true at once without dealing
            // damage, so a target with several hurt boxes is counted once per shot.
            if (hurtBox && hurtBox.healthComponent && !pierced.Add(hurtBox.healthComponent)) return true;

            CharacterBody victim = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.body : null;
            // For bosses and champions, the bullet's damage is raised by 35% for this one hit
            // only, so 100 becomes 135. It is then restored so that later targets on the same
            // bullet take the base value.
            if (victim && (victim.isBoss || victim.isChampion))
            {
                float full = bullet.damage;
                bullet.damage = full * 1.35f;
                bool result = BulletAttack.DefaultHitCallback(bullet, ref hitInfo);
                bullet.damage = full;
                return result;
            }

            return BulletAttack.DefaultHitCallback(bullet, ref hitInfo);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state, once the charge-scaled duration has passed.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Crossfades the full-body layer back to Empty on every exit, including an interrupted
            // one.
            PlayCrossfade("FullBody, Override", "Empty", 0.3f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // OnDeserialize reads this float back in the same position, so the two methods must
            // keep their write and read order matched.
            writer.Write(charge);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charge = reader.ReadSingle();
        }
    }
}
