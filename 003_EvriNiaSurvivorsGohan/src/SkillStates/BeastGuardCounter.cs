/*
 * Runs a counterattack as a timed phase machine driven by FixedUpdate. The body is hidden and held
 * still, teleported above the target, dives at it, fires two blast attacks on contact, then hops
 * up and back before returning to the main state. Appear, Dive and Impact each end by advancing
 * the phase through SetPhase, which resets the shared phaseAge timer. Aim points come from
 * TargetPoint and TargetRadius, so a dead or missing target turns the dive into a straight drop.
 */
using EntityStates;
using EvriNia.Survivors.Gohan.Components;
using RoR2;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    /// <summary>
    /// The reaction to taking a hit: vanish, reappear above the target,
    /// then a straight drive back down — a super-fast kick that impacts with a
    /// crater and a shockwave. Invincible through the whole thing.
    /// </summary>
    public class BeastGuardCounter : BaseSkillState
    {
        /// <summary>
        /// Must be assigned before entry. OnEnter reads it once into targetBody, and it is the only
        /// field written by OnSerialize. Null is allowed.
        /// </summary>
        public GameObject target;

        /// <summary>
        /// Each duration is compared against phaseAge, so it counts from the start of its own
        /// phase, not from entry.
        /// </summary>
        private const float VanishTime = 0.08f;    // blink out
        private const float HangTime = 0.14f;      // held above the target
        private const float MaxDiveTime = 0.4f;    // cap so a far target can't stall it
        private const float HitStopTime = 0.1f;
        private const float RecoverTime = 0.35f;

        /// <summary>
        /// Starts as Vanish, the enum's first value, because OnEnter never sets it.
        /// </summary>
        private Phase phase;
        private float phaseAge;
        /// <summary>
        /// Starts pointing down so the recovery push has a value, and a straight-down dive gives no
        /// horizontal push at all.
        /// </summary>
        private Vector3 diveDir = Vector3.down;
        private CharacterBody targetBody;
        private CharacterModel characterModel;
        /// <summary>
        /// True only while this state holds one increment of invisibilityCount. Appear and OnExit
        /// both check it, so the count is decremented exactly once.
        /// </summary>
        private bool hidden;

        public override void OnEnter()
        {
            base.OnEnter();

            targetBody = target ? target.GetComponent<CharacterBody>() : null;

            Transform mt = GetModelTransform();
            characterModel = mt ? mt.GetComponent<CharacterModel>() : null;

            // invincible for the full counter
            if (NetworkServer.active)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 1.2700001f);

            GohanBeamFX.Blink(characterBody.corePosition, false);
            SZVanish();

            if (characterModel)
            {
                characterModel.invisibilityCount++;
                hidden = true;
            }
            // Zeroing here drops momentum carried in from the previous state, and FixedUpdate
            // keeps it at zero until the dive.
            if (characterMotor) characterMotor.velocity = Vector3.zero;

            // clear the gesture layer
            PlayCrossfade("Gesture, Override", "Empty", 0.05f);

            // the expression turns feral as the counter starts
            GohanFace face = mt ? mt.GetComponent<GohanFace>() : null;
            if (face) face.Express(0.9f, new string[] { "MT_E_Anger3", "LMT_01_Shout1" });
        }

        private Vector3 TargetPoint()
        {
            // Fallback order is a living body's core, then the object's transform, then three
            // units below this body's own core, which makes Appear and Dive aim at the floor
            // beneath.
            if (targetBody && targetBody.healthComponent && targetBody.healthComponent.alive)
                return targetBody.corePosition;
            if (target) return target.transform.position;
            return characterBody.corePosition + Vector3.down * 3f;
        }

        /// <summary>
        /// At least 0.5 so tiny targets still give a usable reach, and 1 when there is no body.
        /// </summary>
        private float TargetRadius() =>
            targetBody ? Mathf.Max(0.5f, targetBody.bestFitRadius) : 1f;

        /// <summary>
        /// Every phase change goes through here, so phaseAge always measures time in the current
        /// phase.
        /// </summary>
        private void SetPhase(Phase next)
        {
            phase = next;
            phaseAge = 0f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            phaseAge += Time.fixedDeltaTime;

            // hold still outside the dive and the recovery
            if (characterMotor && phase != Phase.Dive && phase != Phase.Recover)
                characterMotor.velocity = Vector3.zero;

            switch (phase)
            {
                case Phase.Vanish:
                    if (phaseAge >= VanishTime) Appear();
                    break;
                case Phase.Hang:
                    FaceTarget();
                    if (phaseAge >= HangTime)
                    {
                        SetPhase(Phase.Dive);
                        SZDive();
                    }
                    break;
                case Phase.Dive:
                    Dive();
                    break;
                case Phase.HitStop:
                    if (phaseAge >= HitStopTime)
                    {
                        SetPhase(Phase.Recover);
                        // The push reverses the last dive direction, flattened. For example,
                        // diveDir (0.6, -0.8, 0) gives back (-0.6, 0, 0), which becomes 6 sideways
                        // plus 11 up. A vertical dive leaves only the upward part.
                        Vector3 back = -diveDir;
                        back.y = 0f;
                        if (characterMotor)
                        {
                            characterMotor.Motor.ForceUnground(HitStopTime);
                            characterMotor.velocity =
                                Vector3.up * 11f + (back.sqrMagnitude > 0.01f ? back.normalized * 6f : Vector3.zero);
                        }
                        PlayCrossfade("FullBody, Override", "Empty", RecoverTime);
                    }
                    break;
                case Phase.Recover:
                    // Only the authority advances the state machine.
                    if (isAuthority && phaseAge >= RecoverTime) outer.SetNextStateToMain();
                    break;
            }
        }

        private void Appear()
        {
            Vector3 surface = TargetPoint();
            // Hover height is six plus the target's radius, so larger targets are cleared by more.
            float height = 6f + TargetRadius();

            // ceiling check — fight for room rather than punch through a roof
            RaycastHit hit;
            // The ray reaches 1.5 past the planned height. On a hit the body stops 1.5 below the
            // ceiling, but never lower than 1.5 above the target. For example, radius 1 gives
            // height 7 and an 8.5 ray, and a ceiling 5 up cuts height to 3.5.
            if (Physics.Raycast(surface, Vector3.up, out hit,
                                height + 1.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                height = Mathf.Max(1.5f, hit.distance - 1.5f);

            // offset horizontally a beat so the kick reads from an angle
            Vector3 offset = characterBody.corePosition - surface;
            // The offset points from the target toward where this body started, with length min(2,
            // radius + 1). Radius 0.5 gives 1.5 and radius 3 gives 2. Standing directly over the
            // target gives no offset.
            offset.y = 0f;
            offset = offset.sqrMagnitude > 0.01f
                     ? offset.normalized * Mathf.Min(2f, TargetRadius() + 1f) : Vector3.zero;

            Vector3 aboveTarget = surface + Vector3.up * height + offset;

            // move the body, keeping the offset between its root and its core
            if (isAuthority)
            {
                // aboveTarget is where the core should land, and adding the root-minus-core
                // difference turns it into a root position.
                Vector3 bodyPos = aboveTarget
                    + (characterBody.transform.position - characterBody.corePosition);
                if (characterMotor)
                {
                    characterMotor.Motor.ForceUnground(HitStopTime);
                    characterMotor.Motor.SetPosition(bodyPos, true);
                }
                else characterBody.transform.position = bodyPos;
            }

            // The model is unhidden only after the move, so on this instance it never shows at the
            // old spot.
            if (hidden && characterModel)
            {
                characterModel.invisibilityCount--;
                hidden = false;
            }
            GohanBeamFX.Blink(aboveTarget, true);

            // The clip is stretched over hang, dive and a small tail, with dive time estimated at
            // the dive speed of 75. Height 7 gives about 0.093 s, so the clip lasts about 0.29 s.
            float diveTime = Mathf.Clamp(height / 75f, 0.06f, MaxDiveTime);
            PlayCrossfade("FullBody, Override", "CounterKick", "Counter.playbackRate",
                          HangTime + diveTime + 0.06f, 0.05f);
            FaceTarget();
            SetPhase(Phase.Hang);
        }

        private void FaceTarget()
        {
            Vector3 dir = TargetPoint() - characterBody.corePosition;
            dir.y = 0f;
            if (dir.sqrMagnitude > 0.01f && characterDirection)
                characterDirection.forward = dir.normalized;
        }

        private void Dive()
        {
            // Recomputed every tick, so the dive homes on a moving target while it lives and
            // otherwise falls straight down.
            Vector3 toTarget = TargetPoint() - characterBody.corePosition;
            float dist = toTarget.magnitude;

            bool tracking = targetBody && targetBody.healthComponent
                && targetBody.healthComponent.alive;
            diveDir = tracking && dist > 0.01f ? toTarget / dist : Vector3.down;

            if (characterMotor) characterMotor.velocity = diveDir * 75f;
            FaceTarget();

            // Three ways to end the dive: coming within TargetRadius + 1.2 of a living target,
            // touching ground after the first 0.04 s, or reaching 0.4 s. At 75 units per second,
            // that limit caps the dive at about 30 units.
            bool reached = tracking && dist <= TargetRadius() + 1.2f;
            bool floored = characterMotor && characterMotor.isGrounded && phaseAge > 0.04f;
            if (reached || floored || phaseAge >= MaxDiveTime)
                Impact();
        }

        private void Impact()
        {
            if (characterMotor) characterMotor.velocity = Vector3.zero;

            bool tracking = targetBody && targetBody.healthComponent
                && targetBody.healthComponent.alive;
            // halfway between feet and target if it's still alive; otherwise at the feet
            Vector3 burstAt = tracking
                ? Vector3.Lerp(characterBody.footPosition, TargetPoint(), 0.5f)
                : characterBody.footPosition;

            // the ground burst lands on the floor below the impact point
            Vector3 groundZero = burstAt;
            // The search starts half a unit above burstAt so a point resting on the ground still
            // finds it, and it reaches 25 down. With no floor, the ground burst stays at burstAt.
            RaycastHit floor;
            if (Physics.Raycast(burstAt + Vector3.up * 0.5f, Vector3.down, out floor,
                                25f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                groundZero = floor.point;

            // Damage and the burst effect happen only on the authority, while the visuals and
            // shake below run on every instance.
            if (isAuthority)
            {
                DamageTypeCombo type = DamageTypeCombo.GenericUtility;
                type.damageType |= DamageType.Stun1s;

                // One roll is shared, so both blasts crit together or neither does.
                bool ki = RollCrit();
                new BlastAttack
                {
                    // The direct blast is centred on the target's core with reach radius + 2, full
                    // damage with no falloff, and a downward push. The second blast is wider and
                    // weaker.
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = tracking ? TargetPoint() : burstAt,
                    radius = TargetRadius() + 2f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = damageStat * 5f,
                    baseForce = 0f,
                    bonusForce = Vector3.down * 6000f,
                    procCoefficient = 1f,
                    crit = ki,
                    damageType = type,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                }.Fire();

                // wider ground burst under the target
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = groundZero,
                    radius = 7f,
                    falloffModel = BlastAttack.FalloffModel.SweetSpot,
                    baseDamage = damageStat * 2f,
                    baseForce = 1200f,
                    bonusForce = Vector3.up * 600f,
                    procCoefficient = 0.7f,
                    crit = ki,
                    damageType = type,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                }.Fire();

                if (GohanAssets.rushBurstEffect)
                    EffectManager.SpawnEffect(GohanAssets.rushBurstEffect,
                        new EffectData { origin = groundZero, scale = 7f }, true);

                AddRecoil(-4f, -6f, -1.5f, 1.5f);
            }

            // impact visuals and screen shake for everyone nearby
            GohanKickFX.Impact(burstAt, diveDir, 1.5f);
            // The shake lasts 0.4 s and reaches 35 units.
            Wave wave = new Wave { amplitude = 7f, frequency = 26f, cycleOffset = 0f };
            ShakeEmitter.CreateSimpleShakeEmitter(burstAt, wave, MaxDiveTime, 35f, true);
            SZSmash();

            SetPhase(Phase.HitStop);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SZVanish()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SZDive()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SZSmash()
        {
        }

        public override void OnExit()
        {
            // An exit before Appear would leave the model invisible, so the held increment is
            // undone here.
            if (hidden && characterModel)
            {
                characterModel.invisibilityCount--;
                hidden = false;
            }
            // Recover already cross-faded this layer to Empty, so only earlier exits need it.
            if (phase != Phase.Recover)
                PlayCrossfade("FullBody, Override", "Empty", 0.3f);
            base.OnExit();
        }

        /// <summary>
        /// Before Recover, only a Death-priority interrupt can cut the counter. In Recover, Skill
        /// priority is enough.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
            => phase == Phase.Recover ? InterruptPriority.Skill : InterruptPriority.Death;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Read back in the same order by OnDeserialize.
            writer.Write(target);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            target = reader.ReadGameObject();
        }

        private enum Phase
        {
            Vanish,
            Hang,
            Dive,
            HitStop,
            Recover
        }
    }
}
