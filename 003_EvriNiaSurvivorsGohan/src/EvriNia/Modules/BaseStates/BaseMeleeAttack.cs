using EntityStates;
using RoR2;
using RoR2.Skills;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Modules.BaseStates
{
    /// <summary>
    /// One swing of a melee combo. The subclass sets the fields before calling base.OnEnter. The
    /// hitbox group attacks from attackStartPercentTime to attackEndPercentTime of the swing;
    /// from earlyExitPercentTime on, any skill may cut in, so a held button starts the next step
    /// of the stepped skill; at the end the machine goes back to its main state.
    /// </summary>
    public class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// The combo step, 0 for the first swing; the stepped skill sets it before OnEnter.
        /// </summary>
        protected int swingIndex;

        protected string hitboxGroupName;
        protected DamageTypeCombo damageType;
        protected float damageCoefficient;
        protected float procCoefficient = 1f;
        protected float pushForce;
        protected Vector3 bonusForce;

        protected float baseDuration = 1f;
        protected float attackStartPercentTime;
        protected float attackEndPercentTime;
        protected float earlyExitPercentTime = 1f;

        protected float hitStopDuration;
        protected float attackRecoil;
        protected float hitHopVelocity;

        protected string swingSoundString;
        protected string hitSoundString;
        protected string muzzleString;
        protected string playbackRateParam;
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;

        /// <summary>
        /// This swing's length: baseDuration shortened by attack speed.
        /// </summary>
        protected float duration;

        private float stopwatch;
        private bool hasFired;
        private bool hasHopped;
        private bool inHitPause;
        private float hitPauseTimer;
        private Vector3 storedVelocity;
        private float storedPlaybackRate;
        private Animator animator;
        private OverlapAttack attack;
        private readonly List<HurtBox> hitResults = new List<HurtBox>();

        public void SetStep(int i)
        {
            swingIndex = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            StartAimMode(0.5f + duration, false);

            PlayAttackAnimation();

            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                // The whole combo, so the damage source (e.g. primary) goes with every hit.
                damageType = damageType,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit()
            };
        }

        protected virtual void PlayAttackAnimation()
        {
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);
        }

        protected virtual void PlaySwingEffect()
        {
            if (swingEffectPrefab) EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, muzzleString, false);
        }

        /// <summary>
        /// Runs on the authority each time the attack hits something new. The first hit hops an
        /// airborne attacker up a little and holds the swing still for the hit stop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnHitEnemyAuthority()
        {
            if (!string.IsNullOrEmpty(hitSoundString)) Util.PlaySound(hitSoundString, gameObject);

            if (!hasHopped)
            {
                hasHopped = true;
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
                {
                    characterMotor.Motor.ForceUnground();
                    Vector3 velocity = characterMotor.velocity;
                    characterMotor.velocity = new Vector3(velocity.x, Mathf.Max(velocity.y, hitHopVelocity), velocity.z);
                }
            }

            if (!inHitPause && hitStopDuration > 0f)
            {
                // The hop's velocity is kept and given back when the hit stop ends.
                storedVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                storedPlaybackRate = animator && !string.IsNullOrEmpty(playbackRateParam) ? animator.GetFloat(playbackRateParam) : 1f;
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (inHitPause)
            {
                hitPauseTimer -= Time.fixedDeltaTime;
                if (hitPauseTimer <= 0f) RemoveHitStop();
            }

            if (inHitPause)
            {
                // The swing stands still: no movement, the animation paused, the clock stopped.
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                if (animator && !string.IsNullOrEmpty(playbackRateParam)) animator.SetFloat(playbackRateParam, 0f);
            }
            else
            {
                stopwatch += Time.fixedDeltaTime;
            }

            if (stopwatch >= duration * attackStartPercentTime)
            {
                // The first fire comes even if a long tick already stepped past the window.
                bool first = !hasFired;
                if (first) BeginSwing();
                if (first || stopwatch < duration * attackEndPercentTime) FireAttack();
            }

            if (isAuthority && stopwatch >= duration) outer.SetNextStateToMain();
        }

        private void BeginSwing()
        {
            hasFired = true;
            PlaySwingEffect();
            if (!string.IsNullOrEmpty(swingSoundString)) Util.PlaySound(swingSoundString, gameObject);
            if (isAuthority) AddRecoil(-1f * attackRecoil, -2f * attackRecoil, -0.5f * attackRecoil, 0.5f * attackRecoil);
        }

        private void FireAttack()
        {
            if (!isAuthority) return;
            hitResults.Clear();
            if (attack.Fire(hitResults)) OnHitEnemyAuthority();
        }

        private void RemoveHitStop()
        {
            inHitPause = false;
            if (characterMotor) characterMotor.velocity = storedVelocity;
            if (animator && !string.IsNullOrEmpty(playbackRateParam)) animator.SetFloat(playbackRateParam, storedPlaybackRate);
        }

        public override void OnExit()
        {
            // Cut off in the middle of a hit stop: movement and animation go on as before it.
            if (inHitPause) RemoveHitStop();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}
