using EntityStates;
using EvriNia.Survivors.Gohan.Components;
using RoR2;
using RoR2.Skills;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    /// <summary>
    /// A short wind-up creeps forward, then the body fires along the aim line
    /// in a fast dash with a kick hitbox. On hit it chains lightning to nearby
    /// enemies and flips over the target (BeastKickFlip).
    /// </summary>
    public class BeastKick : BaseSkillState
    {
        /// <summary>
        /// Static, so tuning applies to every instance. The state ends at totalDuration + windup,
        /// which is 0.73 s.
        /// </summary>
        public static float dashDuration = 0.34f;       // length of the burst after the wind-up
        public static float totalDuration = 0.66f;      // whole move after the wind-up

        private GohanProceduralMotion motion;
        private bool launched;
        private bool dashing = true;
        private Vector3 direction;
        private float speed;
        private OverlapAttack attack;
        private bool hasHit;
        private float hitStopTimer;
        private Vector3 storedVelocity;
        private bool flipAfterStop;
        /// <summary>
        /// Captured on entry and handed to BeastKickFlip, which passes it to the flight controller
        /// on exit.
        /// </summary>
        private bool wasFlying;

        private const float windup = 0.07f;       // creep before the pop
        private const float windupSpeed = 0.12f;       // speed factor during the wind-up
        private const float burstStart = 1.45f;        // speed factor at the start of the burst
        private const float burstEnd = 0.7f;        // speed factor at the end of the burst

        public override void OnEnter()
        {
            base.OnEnter();

            GohanFlightController flightCtrl = characterBody
                ? characterBody.GetComponent<GohanFlightController>() : null;
            wasFlying = flightCtrl && flightCtrl.isFlying;

            // the kick follows the aim line, with pitch capped so it stays a kick
            Ray aim = GetAimRay();
            direction = aim.direction;
            // The pitch is clamped before normalizing. An aim of (0, 0.8, 0.6) becomes (0, 0.45,
            // 0.6), then (0, 0.6, 0.8), so roughly 53° up drops to 37°.
            direction.y = Mathf.Clamp(direction.y, -0.4f, 0.45f);
            direction.Normalize();
            // Speed is based on movement speed with the guard's effect left out, times 8.5.
            speed = BeastGuard.MoveSpeedWithoutGuard(characterBody, moveSpeedStat) * 8.5f;

            if (characterDirection)
            {
                Vector3 face = direction;
                face.y = 0f;
                if (face.sqrMagnitude > 0.01f) characterDirection.forward = face.normalized;
            }

            // step off the floor for an upward kick — otherwise the ground eats
            // the launch
            if (characterMotor && direction.y > 0.1f)
                characterMotor.Motor.ForceUnground(0.1f);

            PlayCrossfade("FullBody, Override", "Kick", "Kick.playbackRate", totalDuration + windup, 0.06f);

            // procedural pose: hold back through the wind-up, then drive forward
            Transform mt = GetModelTransform();
            motion = mt ? mt.GetComponent<GohanProceduralMotion>() : null;
            if (motion)
                motion.StartKick(direction, windup, windup + dashDuration, totalDuration + 0.1f);

            // clear the gesture layer
            PlayCrossfade("Gesture, Override", "Empty", 0.08f);

            // straight through whoever you aim at, stunning what it hits
            DamageTypeCombo type = DamageTypeCombo.GenericSecondary;
            type.damageType |= DamageType.Stun1s;
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageStat * 8f,
                procCoefficient = 1f,
                damageType = type,
                hitEffectPrefab = GohanAssets.hitEffect,
                forceVector = direction * 3200f + Vector3.up * 1000f,
                pushAwayForce = 2000f,
                hitBoxGroup = FindHitBoxGroup("FistGroup"),
                isCrit = RollCrit()
            };

            // brief invincibility while committed to the rush
            if (NetworkServer.active)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, windup + dashDuration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // During hit stop, velocity is pinned at zero and everything below is skipped,
            // including hit checks and the timeout, while fixedAge keeps advancing in
            // base.FixedUpdate.
            if (hitStopTimer > 0f)
            {
                hitStopTimer -= Time.fixedDeltaTime;
                if (characterMotor) characterMotor.velocity = Vector3.zero;

                if (hitStopTimer <= 0f)
                {
                    // hit: flip over the target now, resume momentum after
                    if (isAuthority && flipAfterStop)
                        outer.SetNextState(new BeastKickFlip { direction = direction, wasFlying = wasFlying });
                    else if (characterMotor)
                        characterMotor.velocity = storedVelocity;
                }
                return;
            }

            // launch effect once the wind-up is over
            if (!launched && fixedAge >= windup)
            {
                launched = true;
                if (isAuthority && GohanAssets.kickLaunchEffect)
                    EffectManager.SpawnEffect(GohanAssets.kickLaunchEffect,
                        new EffectData
                        {
                            origin = characterBody.corePosition,
                            rotation = Util.QuaternionSafeLookRotation(direction),
                            rootObject = gameObject,
                            scale = 1f
                        }, true);
            }

            if (dashing)
            {
                if (characterMotor)
                {
                    // slow creep during the wind-up, then a burst that eases
                    // from burstStart down to burstEnd
                    float factor;
                    if (fixedAge < windup)
                    {
                        factor = windupSpeed;
                    }
                    else
                    {
                        float t = Mathf.Clamp01((fixedAge - windup) / dashDuration);
                        // Quadratic ease-out, so most of the slowdown comes early. At t = 0.5,
                        // eased is 0.75 and the factor is 1.45 − 0.75 × 0.75 = 0.8875.
                        float eased = 1f - (1f - t) * (1f - t);
                        factor = Mathf.Lerp(burstStart, burstEnd, eased);
                    }
                    characterMotor.velocity = direction * (speed * factor);
                }
                if (characterDirection)
                {
                    Vector3 face = direction;
                    face.y = 0f;
                    if (face.sqrMagnitude > 0.01f) characterDirection.forward = face.normalized;
                }
            }

            // hit detection across the whole dash window (after contact frame)
            if (isAuthority && !hasHit && fixedAge >= 0.035f && fixedAge <= windup + dashDuration)
            {
                // hasHit limits this to the first connecting fire; a fresh list collects that
                // fire's hurtboxes.
                List<HurtBox> hits = new List<HurtBox>();
                if (attack.Fire(hits)) OnHit(hits);
            }

            // dash window over
            if (dashing && fixedAge >= windup + dashDuration)
                EndDash();

            // Timeout for a miss; a hit switches to BeastKickFlip before this is reached.
            if (isAuthority && fixedAge >= totalDuration + windup)
                outer.SetNextStateToMain();
        }

        private void OnHit(List<HurtBox> hits)
        {
            hasHit = true;

            if (motion) motion.KickImpact();

            // big contact pop at the fist, not the body, so it reads as the strike
            Transform fist = FindModelChild("FistHitbox");
            // With no FistHitbox child, the burst lands 2 units ahead of the core along the kick.
            Vector3 contact = fist ? fist.position : characterBody.corePosition + direction * 2f;

            if (GohanAssets.kickImpactEffect)
                EffectManager.SpawnEffect(GohanAssets.kickImpactEffect,
                    new EffectData
                    {
                        origin = contact,
                        rotation = Util.QuaternionSafeLookRotation(direction),
                        scale = 1f
                    }, true);

            // burst then chain: lightning strikes enemies around the hit
            if (GohanAssets.rushBurstEffect)
                EffectManager.SpawnEffect(GohanAssets.rushBurstEffect,
                    new EffectData { origin = contact, scale = 7f }, true);
            LightningBurst(contact);
            // The kick's own hits are passed in so the chain jumps only to enemies it has not
            // struck yet.
            ChainLightning(contact, hits);

            // while seething or more, landing the kick speeds up the secondary's recharge
            if (GohanTension.SeethingOrMore(characterBody) && skillLocator && skillLocator.secondary)
                skillLocator.secondary.RunRecharge(1f);

            EndDash();

            // Set here but applied only where hit stop ends without a flip.
            storedVelocity = -direction * 7f + Vector3.up * 9f;  // knockback impulse
            // A 0.1 s freeze comes before the flip.
            hitStopTimer = 0.1f;
            flipAfterStop = true;

            AddRecoil(-3f, -4f, -1.5f, 1.5f);
        }

        // area damage around the contact point
        private void LightningBurst(Vector3 point)
        {
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = point,
                radius = 7f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damageStat * 2f,
                baseForce = 1200f,
                bonusForce = Vector3.up * 600f,
                procCoefficient = 0.6f,
                crit = RollCrit(),
                damageType = DamageType.Generic,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        // lightning leaps from body to body off the hit
        private void ChainLightning(Vector3 from, List<HurtBox> skip)
        {
            // Keyed by HealthComponent, so an enemy with several hurtboxes counts once.
            HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
            foreach (HurtBox hurtBox in skip)
                if (hurtBox && hurtBox.healthComponent) hit.Add(hurtBox.healthComponent);

            TeamMask enemies = TeamMask.GetEnemyTeams(GetTeam());
            Vector3 point = from;

            // Up to 4 jumps, each starting from the last target struck. The chain stops early when
            // no new living enemy is within 18.
            for (int jump = 0; jump < 4; jump++)
            {
                List<HurtBox> candidates = new List<HurtBox>();
                new SphereSearch
                {
                    origin = point,
                    radius = 18f,
                    mask = LayerIndex.entityPrecise.mask,
                    queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
                }
                .RefreshCandidates()
                .FilterCandidatesByHurtBoxTeam(enemies)
                .FilterCandidatesByDistinctHurtBoxEntities()
                .OrderCandidatesByDistance()
                .GetHurtBoxes(candidates);

                HurtBox next = null;
                // Candidates are sorted by distance, so the first unvisited living one is the
                // nearest.
                foreach (HurtBox candidate in candidates)
                {
                    if (candidate && candidate.healthComponent
                        && candidate.healthComponent.alive
                        && !hit.Contains(candidate.healthComponent))
                    {
                        next = candidate;
                        break;
                    }
                }
                if (!next) break;

                hit.Add(next.healthComponent);
                Vector3 target = next.transform.position;

                if (GohanAssets.lightningArcEffect)
                    EffectManager.SpawnEffect(GohanAssets.lightningArcEffect,
                        new EffectData { start = point, origin = target }, true);

                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = target,
                    radius = 2.5f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = damageStat * 1.6f,
                    procCoefficient = 0.5f,
                    crit = RollCrit(),
                    damageType = DamageType.Generic,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();

                point = target;
            }
        }

        private void EndDash()
        {
            // Idempotent: later calls, including the one from OnExit's path, do nothing once
            // dashing is false.
            if (!dashing) return;
            dashing = false;
            // keep 15% as the landing ease into the flip
            if (characterMotor) characterMotor.velocity *= 0.15f;
        }

        public override void OnExit()
        {
            // interrupted mid-rush: don't leave the body sliding at full speed
            if (dashing && characterMotor) characterMotor.velocity *= 0.15f;
            base.OnExit();
        }

        /// <summary>
        /// Nothing but death interrupts the kick.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
            => InterruptPriority.Death;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The line is sent so remote copies dash along the same direction the authority chose.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}
