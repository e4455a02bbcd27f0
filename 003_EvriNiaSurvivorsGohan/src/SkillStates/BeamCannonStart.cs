/*
 * Entity states for one survivor's skills, plus one small animator helper. BeamCannonStart routes
 * a beam charge: an unempowered body or a quick release goes to ChargeBeamCannon, while a hold
 * past 0.3 s interrupts the "Body" machine into SuperBeamCannon. It also parks the weapon machines
 * in GohanRooted until SuperBeamCannon.IsActive turns false. BeastCombo is a melee swing that
 * locks onto an enemy, lunges at it, re-aims the fist hitbox every tick and syncs the lock over
 * the network. BeastFinisher spends stored tension on a timed radial blast. BeastGuard holds a
 * guard buff while swapping its pose between animator layers, and hands leftover pose cleanup to
 * GuardStanceDrop when it ends early.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using R2API; 
using System;
using RoR2;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using static UnityEngine.UI.GridLayoutGroup;
using RoR2.Skills;
using EvriNia.Modules.Survivors;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using EvriNia.Survivors.Gohan;              // Gohan character namespace (assets, components)
using EvriNia.Survivors.Gohan.Components;   // GohanTension / GohanProceduralMotion / AuraFX

namespace EvriNia.Survivors.Gohan.SkillStates
{
    // Begins the charge. When the body is empowered, holding the key past the hold
    // threshold hands off to SuperBeamCannon; otherwise this falls through to the
    // stock ChargeBeamCannon.
    public class BeamCannonStart : EntityStates.BaseSkillState
    {
        private const float HoldTime = 0.3f; // how long the key must stay held before the charge commits
        /// <summary>
        /// Read once in OnEnter on every instance; when false, FixedUpdate does nothing, so only
        /// the authority's immediate hand-off in OnEnter moves the machine on.
        /// </summary>
        private bool empowered;
        /// <summary>
        /// Set before any SetNextState call so that a later tick cannot queue a second transition
        /// over the first.
        /// </summary>
        private bool decided;

        public override void OnEnter()
        {
            base.OnEnter();

            empowered = SuperBeamCannon.Empowered(base.characterBody);

            if (!empowered)
            {
                // Only the authority picks the next state; non-authority instances simply wait for
                // the synced transition.
                if (base.isAuthority) { decided = true; outer.SetNextState(new ChargeBeamCannon()); }
                return;
            }

            // The charge animation and two-second aim mode play only on the empowered path, which
            // can still fall back to the stock charge if the key is let go.
            base.PlayCrossfade("FullBody, Override", "BeamCharge", "BeamCharge.playbackRate", 1f, 0.15f);
            base.StartAimMode(2f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!base.isAuthority || decided || !empowered)
                return;

            // Released before the hold threshold: the stock charge instead.
            // Held past the threshold: commit to the full charge.
            if (!base.IsKeyDownAuthority())
            {
                decided = true;
                outer.SetNextState(new ChargeBeamCannon());
                return;
            }
            // A key still held on the tick where fixedAge first reaches 0.3 commits; a release at
            // 0.2 takes the stock charge above instead.
            if (base.fixedAge < HoldTime) return;

            decided = true;
            // The aim is sampled once, at commit time, and passed to SuperBeamCannon through its
            // aim field.
            Vector3 aim = base.GetAimRay().direction;

            var body = EntityStateMachine.FindByCustomName(base.gameObject, "Body");
            // Without a machine named "Body" the super cast cannot run, so the stock charge is
            // used even though decided is already set.
            if (!body) { outer.SetNextState(new ChargeBeamCannon()); return; }

            // Death priority lets this interrupt replace whatever the Body machine is running.
            body.SetInterruptState(new SuperBeamCannon { aim = aim },
                EntityStates.InterruptPriority.Death);

            // the weapon state machine is held as well for the duration of the cast
            var weapon = EntityStateMachine.FindByCustomName(base.gameObject, "Weapon");
            // If outer is itself the "Weapon" machine it is skipped here, since outer is moved to
            // GohanRooted just below anyway.
            if (weapon && weapon != outer)
                weapon.SetInterruptState(new GohanRooted(), EntityStates.InterruptPriority.Death);

            outer.SetNextState(new GohanRooted());
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // During the hold window, only interrupts of PrioritySkill or higher can cut this
            // state off.
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }

    // Weapon-machine placeholder while the main machine runs the full cannon cast.
    public class GohanRooted : EntityStates.BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority leaves. The 0.3 s floor before checking IsActive keeps an early
            // check from ending the state at once, and the 15 s cap frees the machine even if
            // IsActive never turns false.
            if (!base.isAuthority) return;
            // leave once the cast has ended, or after 15s at the latest
            if (base.fixedAge > 15f
                || (base.fixedAge > 0.3f
                    && !SuperBeamCannon.IsActive(base.gameObject)))
                outer.SetNextStateToMain();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority means ordinary skill inputs cannot pull the machine out while it is
            // rooted.
            return EntityStates.InterruptPriority.Death;
        }
    }

    /// <summary>
    /// Melee combo step in which a swingIndex of 2 or more picks heavier damage, force, duration
    /// and effects. On the authority it locks one enemy at entry, then steers facing, lunge and the
    /// fist hitbox toward that enemy every tick.
    /// </summary>
    public class BeastCombo : EvriNia.Modules.BaseStates.BaseMeleeAttack
    {
        /// <summary>
        /// LockDistance and LockAngle bound only the initial BullseyeSearch; SwingDirection keeps a
        /// lock using its own looser limits.
        /// </summary>
        private const float LockDistance = 9f;
        private const float LockAngle = 35f;
        /// <summary>
        /// LungeStop is the core-to-target distance where the lunge halts. FistReach is how far
        /// from the body core the hitbox sits, and MaxPitch caps its tilt in degrees.
        /// </summary>
        private const float LungeStop = 2.2f;
        private const float LungeSpeed = 22f;
        private const float FistReach = 1.9f;
        private const float MaxPitch = 70f;

        /// <summary>
        /// Null when nothing was found or the lock was lost; on non-authority instances it is set
        /// only by OnDeserialize.
        /// </summary>
        private RoR2.HurtBox lockedTarget;
        private Transform fistBox;
        private Vector3 fistLocalPosition;
        private Quaternion fistLocalRotation;
        /// <summary>
        /// Its comboAimPitch is fed from the final hitbox aim and zeroed on exit.
        /// </summary>
        private EvriNia.Survivors.Gohan.Components.GohanProceduralMotion motion;

        private void AcquireTarget()
        {
            Ray ray = base.GetAimRay();
            var search = new BullseyeSearch
            {
                viewer = base.characterBody,
                teamMaskFilter = TeamMask.GetEnemyTeams(base.GetTeam()),
                searchOrigin = ray.origin,
                searchDirection = ray.direction,
                maxDistanceFilter = LockDistance,
                maxAngleFilter = LockAngle,
                sortMode = BullseyeSearch.SortMode.Angle,
                filterByLoS = true
            };
            search.RefreshCandidates();
            // Candidates are sorted by angle to the aim, so the first live hurtbox is the one
            // nearest the crosshair; with none, lockedTarget stays null and the swing follows the
            // plain aim ray.
            lockedTarget = search.GetResults().FirstOrDefault(h => h && h.healthComponent && h.healthComponent.alive);
        }

        private Vector3 SwingDirection()
        {
            Ray ray = base.GetAimRay();
            if (lockedTarget && lockedTarget.healthComponent && lockedTarget.healthComponent.alive)
            {
                Vector3 offset = lockedTarget.transform.position - ray.origin;
                // The lock holds only while the target is within 10.5 units (10.5 squared is
                // 110.25), within about 53 degrees of the aim (a dot of at least 0.6) and not
                // behind world geometry. For example, a target 12 units away fails the first test.
                if (offset.sqrMagnitude <= 110.25f
                    && Vector3.Dot(offset.normalized, ray.direction) >= 0.6f
                    && !Physics.Linecast(ray.origin, lockedTarget.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    return offset;
            }
            // Any failure clears the lock for good, so Lunge and the grounded pitch rule in
            // AimFistBox stop treating the swing as locked on later ticks.
            lockedTarget = null;
            // The unlocked result is a unit vector, while the locked result is the raw offset;
            // callers normalize or flatten it themselves.
            return ray.direction;
        }

        private void FaceSwing()
        {
            Vector3 dir = SwingDirection();
            // Only the horizontal part turns the body, and the 0.001 check skips a straight up or
            // down aim whose flattened vector is near zero.
            dir.y = 0f;
            if (base.characterDirection && dir.sqrMagnitude > 0.001f)
            {
                base.characterDirection.forward = dir.normalized;
                base.characterDirection.moveVector = dir.normalized;
            }
        }

        private void Lunge()
        {
            if (!base.isAuthority || !base.characterMotor || !lockedTarget) return;
            // Lunging stops once the attack window closes (duration times 0.4), so the rest of the
            // swing stays in place.
            if (base.fixedAge > duration * attackEndPercentTime) return;

            Vector3 toTarget = lockedTarget.transform.position - base.characterBody.corePosition;
            float distance = toTarget.magnitude;
            // Inside LungeStop the body holds position; when airborne and falling, vertical
            // velocity is zeroed so the attacker hangs beside the target for the hit.
            if (distance <= LungeStop)
            {
                if (!base.characterMotor.isGrounded && base.characterMotor.velocity.y < 0f)
                    base.characterMotor.velocity = new Vector3(base.characterMotor.velocity.x, 0f, base.characterMotor.velocity.z);
                return;
            }

            // grounded but the goal is above us - leave the ground for the lunge
            if (base.characterMotor.isGrounded && toTarget.y > 1.2f)
                base.characterMotor.Motor.ForceUnground();

            // In the air, downward velocity is cancelled so the lunge does not sink; on the
            // ground, a target below the body is approached along a flat line.
            if (!base.characterMotor.isGrounded)
                base.characterMotor.velocity = new Vector3(base.characterMotor.velocity.x,
                    Mathf.Max(0f, base.characterMotor.velocity.y), base.characterMotor.velocity.z);
            else if (toTarget.y < 0f)
                toTarget.y = 0f;

            // The step is capped so the move never passes LungeStop. At a 0.02 s tick the full
            // step is 22 × 0.02 = 0.44, but at a distance of 2.5 it shrinks to 2.5 − 2.2 = 0.3.
            float step = Mathf.Min(LungeSpeed * Time.fixedDeltaTime, distance - LungeStop);
            // rootMotion is added to rather than replaced, so this combines with any other root
            // motion queued on the same tick.
            base.characterMotor.rootMotion += toTarget.normalized * step;
        }

        private void AimFistBox()
        {
            if (!fistBox) return;
            Vector3 dir = SwingDirection();
            if (dir.sqrMagnitude < 0.001f) return;
            dir.Normalize();

            // pitch is clamped to MaxPitch either way
            float pitch = Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f)) * Mathf.Rad2Deg;
            // Past 70 degrees the direction is rebuilt as its horizontal heading tilted by exactly
            // 70 degrees, up or down. A dir.y of 0.98 (about 78.5 degrees) is one such case, and a
            // nearly vertical aim falls back to the body's forward as its heading.
            if (Mathf.Abs(pitch) > MaxPitch)
            {
                Vector3 flat = new Vector3(dir.x, 0f, dir.z);
                flat = flat.sqrMagnitude > 0.001f ? flat.normalized : base.transform.forward;
                dir = Quaternion.AngleAxis(-Mathf.Sign(pitch) * MaxPitch, Vector3.Cross(Vector3.up, flat)) * flat;
            }

            // grounded without a lock: only a fraction of the downward pitch is kept,
            // so the fist still lands out front
            if (base.characterMotor && base.characterMotor.isGrounded && !lockedTarget && dir.y < 0f)
                dir = new Vector3(dir.x, dir.y * 0.35f, dir.z).normalized;

            // The hitbox sits 1.9 units from the core along the final direction. A grounded,
            // unlocked aim with y −0.5 has already been scaled to −0.175 and renormalized by this
            // point.
            fistBox.position = base.characterBody.corePosition + dir * FistReach;
            fistBox.rotation = Quaternion.LookRotation(dir, Vector3.up);
            // The procedural motion receives the pitch of the final, clamped direction rather than
            // the raw aim.
            if (motion)
                motion.comboAimPitch = Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f)) * Mathf.Rad2Deg;
        }

        public override void FixedUpdate()
        {
            // Facing, lunge and hitbox aim all update before base.FixedUpdate is called, so the
            // base tick sees the current hitbox pose. FaceSwing runs first and drops a lost lock
            // before Lunge reads it.
            FaceSwing();
            Lunge();
            AimFistBox();
            base.FixedUpdate();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // A missing lock is written as a default reference, so the reader always consumes the
            // same field.
            writer.Write(lockedTarget ? RoR2.HurtBoxReference.FromHurtBox(lockedTarget) : default(RoR2.HurtBoxReference));
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            // Non-authority instances get their lock only here, because AcquireTarget runs on the
            // authority alone.
            lockedTarget = reader.ReadHurtBoxReference().ResolveHurtBox();
        }

        public override void OnEnter()
        {
            // All tuning fields are assigned before base.OnEnter is called. A swingIndex of 2 or
            // more selects the finisher values, for example damage 2.8 instead of 2 and duration
            // 0.62 instead of 0.42.
            hitboxGroupName = "FistGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = swingIndex >= 2 ? 2.8f : 2f;
            procCoefficient = 1f;
            // the big shove only rides the finishing hit
            pushForce = swingIndex >= 2 ? 900f : 400f;
            bonusForce = Vector3.zero;
            baseDuration = swingIndex >= 2 ? 0.62f : 0.42f;
            // These are fractions of duration. With an unscaled 0.42 s swing, the hit window runs
            // from about 0.09 s to 0.17 s and early exit opens near 0.23 s.
            attackStartPercentTime = 0.22f;
            attackEndPercentTime = 0.4f;
            earlyExitPercentTime = 0.55f;
            hitStopDuration = swingIndex >= 2 ? 0.04f : 0.012f;
            attackRecoil = 0.4f;
            hitHopVelocity = 4f;
            swingSoundString = "";
            hitSoundString = "";
            muzzleString = "SwingCenter";
            playbackRateParam = "Slash.playbackRate";
            // the shared swing burst is not spawned - only the hit effect runs
            swingEffectPrefab = null;
            hitEffectPrefab = swingIndex >= 2 ? GohanAssets.punchFinisherEffect : GohanAssets.punchHitEffect;
            // If the chosen punch effect asset is missing, the generic hit effect is used instead.
            if (!hitEffectPrefab) hitEffectPrefab = GohanAssets.hitEffect;

            base.OnEnter();

            // the fist hitbox is re-aimed every tick; its rest pose is kept for exit
            ChildLocator childLocator = base.GetModelChildLocator();
            // Without a "FistHitbox" child, the hitbox is never moved and AimFistBox returns at
            // once.
            fistBox = childLocator ? childLocator.FindChild("FistHitbox") : null;
            if (fistBox)
            {
                fistLocalPosition = fistBox.localPosition;
                fistLocalRotation = fistBox.localRotation;
            }

            Transform model = base.GetModelTransform();
            motion = model ? model.GetComponent<EvriNia.Survivors.Gohan.Components.GohanProceduralMotion>() : null;

            // Only the authority searches for a target; the following FaceSwing and AimFistBox run
            // on every instance with whatever lock it holds.
            if (base.isAuthority) AcquireTarget();
            FaceSwing();
            AimFistBox();
        }

        public override void OnExit()
        {
            // fist returns home when the state ends (cancel, normal exit, either way)
            if (fistBox)
            {
                fistBox.localPosition = fistLocalPosition;
                fistBox.localRotation = fistLocalRotation;
            }
            // Zeroing comboAimPitch keeps the procedural motion from holding the last swing pitch.
            if (motion) motion.comboAimPitch = 0f;
            base.OnExit();
        }

        protected override void PlaySwingEffect()
        {
            Transform muzzle = base.FindModelChild(muzzleString);
            // Falls back to one unit above the body when the muzzle child is missing.
            Vector3 origin = muzzle ? muzzle.position : base.transform.position + Vector3.up;
            Vector3 dir = SwingDirection();
            dir.y = 0f;
            // A vertical aim flattens to zero, so the body's facing is used instead.
            if (dir.sqrMagnitude < 0.001f)
                dir = base.characterDirection ? base.characterDirection.forward : base.transform.forward;
            dir.Normalize();

            bool heavy = swingIndex >= 2;
            // These effects switch on the same swingIndex threshold of 2 that sets the heavier
            // damage.
            GohanKickFX.PunchSwing(origin + dir * 0.2f, dir, heavy, muzzle);
            GohanSZBoltBurst.Create(origin + dir * 0.3f, dir, heavy ? 1f : 0.65f, heavy ? 4 : 2);
        }

        protected override void PlayAttackAnimation()
        {
            // Blend is 26% of duration, held between 0.08 and 0.14 s. A 0.42 s swing gives 0.109,
            // and a 0.62 s swing gives 0.161, which clamps to 0.14.
            float blend = Mathf.Clamp(duration * 0.26f, 0.08f, 0.14f);
            // swingIndex values 0, 1 and 2 pick the states Slash1, Slash2 and Slash3.
            base.PlayCrossfade("FullBody, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, blend);
            // keep the companion gesture layer neutral so nothing idles over the swing
            base.PlayCrossfade("Gesture, Override", "Empty", blend);
        }
    }

    // Tension-scaled finisher: a roar pose with converging ribbons, then a radial
    // blast whose radius and damage grow with the stored tension.
    public class BeastFinisher : EntityStates.BaseState
    {
        private float power; // 0..1 from Tension
        /// <summary>
        /// Set when Blast fires, so the blast runs only once and both the velocity lock and the
        /// converge pulses stop.
        /// </summary>
        private bool blasted;
        /// <summary>
        /// Stays −1 without an animator or layer, and Blast then skips its animation step.
        /// </summary>
        private int fullBodyLayer = -1;
        private Animator animator;
        private static readonly int PowerUpState = Animator.StringToHash("MenuPowerUp");
        /// <summary>
        /// True only when the MenuPowerUp state exists; it decides how Blast and OnExit clear the
        /// pose.
        /// </summary>
        private bool roarPose;
        private float nextConverge;

        public override void OnEnter()
        {
            base.OnEnter();
            // Tension is read on a 0–100 scale: 50 gives power 0.5, and anything above 100 clamps
            // to 1.
            power = Mathf.Clamp01(GohanTension.TensionOf(base.characterBody) / 100f);

            // Only the server starts the tension finisher and grants 0.75 s of hidden
            // invincibility, which covers the wind-up to the blast at 0.55 s.
            if (NetworkServer.active)
            {
                GohanTension tension = GohanTension.Of(base.characterBody);
                if (tension) tension.BeginFinisher();
                base.characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.75f);
            }

            // the roar pose; falls back to the power-charge pose on
            // rigs whose controller has no MenuPowerUp state
            animator = base.GetModelAnimator();
            if (animator)
            {
                fullBodyLayer = animator.GetLayerIndex("FullBody, Override");
                if (fullBodyLayer >= 0 && animator.HasState(fullBodyLayer, PowerUpState))
                {
                    // Menu.playbackRate is set only when the controller declares that parameter.
                    foreach (var parameter in animator.parameters)
                        if (parameter.name == "Menu.playbackRate")
                            animator.SetFloat("Menu.playbackRate", 1.3f);
                    animator.CrossFadeInFixedTime(PowerUpState, 0.12f, fullBodyLayer);
                    roarPose = true;
                }
                else
                    base.PlayCrossfade("FullBody, Override", "BeamCharge", "BeamCharge.playbackRate", 1.1f, 0.12f);
            }

            GohanSZAura aura = GohanSZAura.For(base.characterBody);
            if (aura) aura.Boost(1.1500001f);
            // Ten ribbons spawn at once, and nextConverge schedules the first pulse at 0.12 s.
            Converge(10);
            nextConverge = 0.12f;
            if (base.characterMotor) base.characterMotor.velocity = Vector3.zero;

            var shake = new Wave { amplitude = 1.5f, frequency = 30f, cycleOffset = 0f };
            ShakeEmitter.CreateSimpleShakeEmitter(base.characterBody.corePosition, shake, 0.55f, 25f, true);

            SZCutIn();
        }

        private void Converge(int count)
        {
            Vector3 center = base.characterBody.corePosition;
            Transform tracked = base.characterBody.coreTransform;
            // Each ribbon starts 4.5 to 8 units out in a random direction and converges on the
            // body core; the other two random values vary each ribbon.
            for (int i = 0; i < count; i++)
                GohanSZConverge.Create(center + Random.onUnitSphere * Random.Range(4.5f, 8f), tracked, center,
                    Random.Range(0.7f, 1.1f), Random.Range(0.3f, 0.45f));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Until the blast, the authority pins velocity to zero on every tick to hold the
            // character in place.
            if (!blasted && base.characterMotor && base.isAuthority) base.characterMotor.velocity = Vector3.zero;

            // converge pulses keep coming until the blast
            if (!blasted && fixedAge < 0.55f && fixedAge >= nextConverge)
            {
                // Pulses fire every 0.12 s until 0.55 s, so about four pulses (near 0.12, 0.24,
                // 0.36 and 0.48) each add three ribbons.
                nextConverge = fixedAge + 0.12f;
                Converge(3);
            }
            // The blast runs on every instance so its visuals play everywhere; the damage and
            // strikes inside it are limited to the authority.
            if (!blasted && fixedAge >= 0.55f) Blast();

            // The state ends at 1 s, leaving about 0.45 s after the blast.
            if (base.isAuthority && base.fixedAge >= 1f)
                outer.SetNextStateToMain();
        }

        private void Blast()
        {
            blasted = true;
            Vector3 center = base.characterBody.corePosition;
            // The radius grows linearly with power: 14 at empty, 19 at half and 24 at full.
            float radius = Mathf.Lerp(14f, 24f, power);

            // The shockwave ring below uses 80% of the radius, which is 15.2 at half tension; full
            // tension's 19.2 is capped to 16.
            GohanBeamFX.Impact(center, Vector3.up, 1f);

            // the expanding shockwave ring shows the radius (capped at 16)
            GohanSZShockwave.Create(center, Mathf.Min(16f, radius * 0.8f));

            // a ring of bolt bursts around the blast, then lightning licks scattering outward
            for (int i = 0; i < 10; i++)
            {
                // Ten bursts sit 36 degrees apart with up to 10 degrees of jitter, each placed 55
                // to 90% of the radius out and 0.4 above the center.
                Vector3 dir = Quaternion.Euler(0f, i * 36f + Random.Range(-10f, 10f), 0f) * Vector3.forward;
                GohanSZBoltBurst.TryCreate(center + dir * radius * Random.Range(0.55f, 0.9f) + Vector3.up * 0.4f, Vector3.up, 1.6f, 6);
            }
            // one large center burst
            GohanSZBoltBurst.TryCreate(center, Vector3.zero, 4f, 16);
            for (int i = 0; i < 16; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // The vertical part is folded upward and flattened to 60%, so the lightning
                // spreads outward and slightly up; endpoints reach 50 to 100% of the radius.
                dir.y = Mathf.Abs(dir.y) * 0.6f;
                GohanLightning.Spawn(center, center + dir.normalized * radius * Random.Range(0.5f, 1f), 0.09f, Random.Range(0.3f, 0.5f), 2, 0.25f, i % 2 == 0);
            }

            var kick = new Wave { amplitude = 9f, frequency = 22f, cycleOffset = 0f };
            ShakeEmitter.CreateSimpleShakeEmitter(center, kick, 0.7f, 60f, true);

            if (fullBodyLayer >= 0 && animator)
            {

                // The roar pose is faded out here, which is why OnExit only resets the layer for
                // the fallback pose.
                if (roarPose)
                    animator.CrossFadeInFixedTime("Empty", 0.35f, fullBodyLayer);

                else
                    base.PlayCrossfade("FullBody, Override", "BeamFire", "BeamFire.playbackRate", 0.5f, 0.05f);
            }

            SZBlast();

            // Everything below this point changes game state and runs only on the authority.
            if (!base.isAuthority) return;

            // damage scales with tension: 8x at empty, 30x at full
            new BlastAttack
            {
                // At half tension the coefficient is 19 (damageStat × 19), and with no falloff
                // every target inside the radius takes the full amount.
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = base.GetTeam(),
                position = center,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = (damageStat * Mathf.Lerp(8f, 30f, power)),
                baseForce = 3500f,
                bonusForce = Vector3.up * 1500f,
                procCoefficient = 1f,
                crit = base.RollCrit(),
                damageType = DamageType.Stun1s,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            GohanTension tension = GohanTension.Of(base.characterBody);
            if (tension)
            {
                // Strikes search 1.6 times the blast radius (30.4 units at half tension) and hit
                // at most the first six enemies returned.
                List<RoR2.HurtBox> targets = tension.FindEnemies(center, radius * 1.6f);
                int total = Mathf.Min(6, targets.Count);
                for (int i = 0; i < total; i++)
                    tension.Strike(center + Vector3.up * 1.5f, targets[i].transform.position, 2f, 3f);
            }
        }

        public override void OnExit()
        {
            // Only the fallback charge pose needs resetting here, since the roar path already
            // faded to Empty in Blast.
            if (!roarPose) base.PlayCrossfade("FullBody, Override", "Empty", 0.3f);
            base.OnExit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SZCutIn() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SZBlast() { }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority keeps the finisher from being cancelled by any interrupt below that
            // level.
            return EntityStates.InterruptPriority.Death;
        }
    }

    /// <summary>
    /// Timed guard that holds a server-side guard buff for 2.5 s and ends early when an attack
    /// input is pressed. It also switches its animation between the full-body and gesture layers
    /// according to movement.
    /// </summary>
    public class BeastGuard : EntityStates.BaseSkillState
    {
        /// <summary>
        /// Hysteresis thresholds for horizontal speed: the pose moves to the upper layer above 0.8
        /// and returns only below 0.35, so speeds in between keep the current layer.
        /// </summary>
        private const float MoveOn = 0.8f;
        private const float MoveOff = 0.35f;
        /// <summary>
        /// A changed wish must last this long before a swap happens; Blend is the crossfade time of
        /// each swap.
        /// </summary>
        private const float Debounce = 0.08f;
        private const float Blend = 0.2f;

        private static float stateDuration => 2.5f;

        private Animator animator;
        private int fullLayer = -1, gestureLayer = -1;
        /// <summary>
        /// Stays 0 when no "Guard" clip is found, which disables layer swaps in Update.
        /// </summary>
        private float clipLength;
        private bool upper;
        private float swapTimer;
        private Vector3 lastPosition;
        /// <summary>
        /// Smoothed horizontal speed, measured from the position change between frames.
        /// </summary>
        private float speed;
        private EvriNia.Survivors.Gohan.Components.GohanProceduralMotion motion;
        /// <summary>
        /// Records whether an attack input or a held special key ended the guard; it is used only
        /// in the exit log.
        /// </summary>
        private bool cancelledIntoSkill;

        public override void OnEnter()
        {
            base.OnEnter();

            base.PlayCrossfade("FullBody, Override", "Guard", "Guard.playbackRate", stateDuration, 0.12f);
            base.PlayCrossfade("Gesture, Override", "Empty", 0.12f);
            GohanBeamFX.GuardFlash(base.characterBody.corePosition);

            animator = base.GetModelAnimator();
            if (animator)
            {
                fullLayer = animator.GetLayerIndex("FullBody, Override");
                gestureLayer = animator.GetLayerIndex("Gesture, Override");
                RuntimeAnimatorController controller = animator.runtimeAnimatorController;
                if (controller)
                    foreach (AnimationClip clip in controller.animationClips)
                        if (clip && clip.name == "Guard") clipLength = clip.length;
            }

            Transform model = base.GetModelTransform();
            motion = model ? model.GetComponent<EvriNia.Survivors.Gohan.Components.GohanProceduralMotion>() : null;
            // Seeding lastPosition keeps the first Update from treating the whole distance from
            // the origin as movement.
            lastPosition = base.transform.position;

            if (NetworkServer.active)
            {
                // A fresh guard clears any spent-counter marker and grants the guard buff for the
                // same 2.5 s as the state.
                base.characterBody.ClearTimedBuffs(GohanBuffs.guardCounterUsedBuff);
                base.characterBody.AddTimedBuff(GohanBuffs.guardBuff, 2.5f);
            }
        }

        public override void Update()
        {
            base.Update();

            // The dt floor avoids dividing by zero on a zero-length frame.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            Vector3 delta = base.transform.position - lastPosition;
            lastPosition = base.transform.position;
            delta.y = 0f;
            // Exponential smoothing: at 60 fps, dt ≈ 0.0167 gives a blend of 0.2, so speed moves a
            // fifth of the way to each new reading.
            speed = Mathf.Lerp(speed, delta.magnitude / dt, Mathf.Clamp01(dt * 12f));

            // the guard moves to the upper-body layer while airborne or moving;
            // otherwise it stays on the full-body layer
            if (!animator || fullLayer < 0 || gestureLayer < 0 || clipLength <= 0f
                || base.age < 0.15f || base.age > stateDuration - 0.25f) return;
            // Swaps are skipped in the first 0.15 s and after 2.25 s. In the air the upper layer
            // is always wanted; on the ground the threshold depends on the current layer.
            bool wantUpper = (base.characterMotor && !base.characterMotor.isGrounded)
                || (upper ? speed > MoveOff : speed > MoveOn);

            // The timer grows only while the wish differs from the current layer and resets as
            // soon as they agree, so a 0.05 s flicker never reaches the 0.08 s Debounce.
            swapTimer = wantUpper != upper ? swapTimer + Time.deltaTime : 0f;
            if (swapTimer < Debounce) return;
            swapTimer = 0f;
            upper = wantUpper;

            int fromLayer = upper ? fullLayer : gestureLayer;
            int toLayer = upper ? gestureLayer : fullLayer;

            // keep the guard frame on hand-off
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(fromLayer);
            // Normalized time comes from the layer being left when it is playing Guard, wrapped
            // into 0–1. Otherwise it comes from elapsed time: age 1.0 of 2.5 gives 0.4, which
            // times clipLength becomes the start offset on the new layer.
            float normalized = info.IsName("Guard") ? Mathf.Repeat(info.normalizedTime, 1f)
                                                    : Mathf.Clamp01(base.age / stateDuration);
            animator.CrossFadeInFixedTime("Guard", Blend, toLayer, normalized * clipLength);
            // The old layer fades to Empty over the same Blend, so the two crossfades overlap.
            animator.CrossFadeInFixedTime("Empty", Blend, fromLayer);

            if (motion) motion.guardUpperBody = upper;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // no sprinting while guarding
            if (base.isAuthority) base.characterBody.isSprinting = false;
            // Presses in the first 0.05 s are ignored, so a press still flagged justPressed on the
            // opening ticks does not end the guard at once.
            if (base.isAuthority && base.fixedAge > 0.05f && base.inputBank)
            {
                // an attack input cancels the guard
                if (base.inputBank.skill1.justPressed || base.inputBank.skill2.justPressed || base.inputBank.skill4.justPressed)
                {
                    cancelledIntoSkill = true;
                    outer.SetNextStateToMain();
                    return;
                }
            }
            if (base.isAuthority && base.fixedAge >= stateDuration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Only an early end schedules the pose cleanup; a full-length guard leaves the layers
            // as they are.
            if (base.fixedAge < stateDuration)
                GuardStanceDrop.Schedule(animator, fullLayer, gestureLayer);
            if (motion) motion.guardUpperBody = false;

            // a counter already spent the guard - don't let exit eat a fresh one
            bool countered = base.characterBody && GohanBuffs.guardCounterUsedBuff
                && base.characterBody.HasBuff(GohanBuffs.guardCounterUsedBuff);
            // The server clears the guard buff on exit unless a counter was spent, in which case
            // the buff runs out on its own timer.
            if (NetworkServer.active && base.characterBody && !countered)
                base.characterBody.ClearTimedBuffs(GohanBuffs.guardBuff);

            // a special key still held when the guard ends early also counts as a cancel
            if (!cancelledIntoSkill && base.isAuthority && base.inputBank
                && base.inputBank.skill4.down && base.fixedAge < stateDuration)
                cancelledIntoSkill = true;
            // Written only on the authority, with the guard's duration, counter and cancel flags,
            // and the utility slot's stock and cooldown.
            if (base.isAuthority && base.skillLocator && base.skillLocator.utility)
                Log.Info("[GohanGuard] ended after " + base.fixedAge.ToString("0.00") + "s: countered=" + countered
                    + " cancelled=" + cancelledIntoSkill
                    + " -> stock " + base.skillLocator.utility.stock
                    + ", cooldown " + base.skillLocator.utility.cooldownRemaining.ToString("0.0") + "s");
            base.OnExit();
        }

        /// <summary>
        /// While the guard buff is active, scales move speed by the guard penalty
        /// ratio (a larger penalty when exhausted).
        /// </summary>
        public static float MoveSpeedWithoutGuard(RoR2.CharacterBody body, float moveSpeed)
        {
            // Without the guard buff, or when the buff definition is missing, the speed is
            // returned unchanged.
            if (!body || !GohanBuffs.guardBuff || !body.HasBuff(GohanBuffs.guardBuff)) return moveSpeed;

            float penalty = 3f;
            if (GohanBuffs.exhaustedBuff && body.HasBuff(GohanBuffs.exhaustedBuff))
                penalty += 0.25f;

            // With the base penalty of 3 this returns 4/1 = 4 × moveSpeed; when exhausted it
            // returns 4.25/1.25 = 3.4 × moveSpeed.
            return moveSpeed * (1f + penalty) / (1f + penalty - 3f);
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // Interrupts of PrioritySkill or higher can end the guard, and OnExit still runs its
            // cleanup in that case.
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }

    // Fades any lingering guard pose out on the frame after the guard ends.
    public class GuardStanceDrop : MonoBehaviour
    {
        private Animator animator;
        private int fullLayer;
        private int gestureLayer;

        /// <summary>
        /// Each call adds a fresh component to the animator's object; each one acts once and then
        /// removes itself.
        /// </summary>
        public static void Schedule(Animator animator, int fullLayer, int gestureLayer)
        {
            if (!animator) return;
            GuardStanceDrop drop = animator.gameObject.AddComponent<GuardStanceDrop>();
            drop.animator = animator;
            drop.fullLayer = fullLayer;
            drop.gestureLayer = gestureLayer;
        }

        /// <summary>
        /// On its first LateUpdate the component checks both layers, then destroys itself whether
        /// or not the animator still exists.
        /// </summary>
        private void LateUpdate()
        {
            if (animator)
            {
                Drop(fullLayer);
                Drop(gestureLayer);
            }
            Destroy(this);
        }

        private void Drop(int layer)
        {
            // A −1 index, left when the layer was not found, is skipped.
            if (layer < 0) return;
            // During a transition the target state is checked, so a blend still heading into Guard
            // is faded out as well.
            bool guarding = animator.IsInTransition(layer)
                ? animator.GetNextAnimatorStateInfo(layer).IsName("Guard")
                : animator.GetCurrentAnimatorStateInfo(layer).IsName("Guard");
            if (guarding) animator.CrossFadeInFixedTime("Empty", 0.25f, layer);
        }
    }
}
