/*
 * Dashes at a fixed speed along a direction chosen once on entry, keeping vertical motion, then
 * fires one area blast where the dash ends. The blast is triggered by the timer in FixedUpdate or
 * by OnExit when the state is cut short. hasBurst turns the second call into a no-op. Only the
 * authority picks the direction and fires the blast, and forwardDirection is serialised for other
 * instances.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    /// <summary>
    /// A directional dash along the move input (or facing, with no input),
    /// keeping the current vertical motion. Bursts on arrival.
    /// </summary>
    public class BeastRush : BaseSkillState
    {
        public static float duration = 0.45f;
        public static float speedCoefficient = 6.5f;

        private Vector3 forwardDirection;
        private Vector3 previousPosition;
        private float rollSpeed;
        private bool hasBurst;      // guards the two exit paths from double-firing

        public override void OnEnter()
        {
            base.OnEnter();

            // With no move input the current facing is used. Only the authority reads input, and
            // other instances get the direction from OnDeserialize.
            if (isAuthority && inputBank && characterDirection)
            {
                forwardDirection = (inputBank.moveVector == Vector3.zero
                    ? characterDirection.forward : inputBank.moveVector).normalized;
            }

            // Speed stays the same for the whole dash. A move speed of 7 gives 45.5 units per
            // second, about 20 units over the 0.45 s duration.
            rollSpeed = moveSpeedStat * speedCoefficient;

            if (characterMotor)
            {
                characterMotor.velocity.y = 0f;
                characterMotor.velocity = forwardDirection * rollSpeed;
            }

            previousPosition = transform.position;

            PlayCrossfade("FullBody, Override", "Roll", "Roll.playbackRate", duration, 0.08f);
            Util.PlaySound("Play_loader_shift_start", gameObject);

            if (NetworkServer.active)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterDirection) characterDirection.forward = forwardDirection;

            if (characterMotor)
            {
                Vector3 velocity = forwardDirection * rollSpeed;
                velocity.y = characterMotor.velocity.y; // keep the vertical motion
                characterMotor.velocity = velocity;
            }

            // Burst runs before the state change, so OnExit finds hasBurst already set and does
            // not fire again.
            if (isAuthority && fixedAge >= duration)
            {
                Burst();
                outer.SetNextStateToMain();
            }
        }

        // the exit burst: area damage around the landing point. Fires once
        // whether the dash ran out on its own or the state was cut short.
        private void Burst()
        {
            if (hasBurst || !isAuthority) return;
            hasBurst = true;

            // A radius-7 blast with no falloff, dealing three times damage around the body's root
            // position.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = teamComponent.teamIndex,
                position = transform.position,
                radius = 7f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damageStat * 3f,
                procCoefficient = 1f,
                crit = RollCrit(),
                damageType = DamageType.Generic,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                impactEffect = GohanAssets.hitEffect
                    ? EffectCatalog.FindEffectIndexFromPrefab(GohanAssets.hitEffect) : EffectIndex.Invalid
            }.Fire();
            Util.PlaySound("Play_loader_m1_impact", gameObject);

            if (GohanAssets.rushBurstEffect)
                EffectManager.SpawnEffect(GohanAssets.rushBurstEffect,
                    new EffectData { origin = transform.position, scale = 7f }, true);
        }

        public override void OnExit()
        {
            // cut short before the timer ran out: still make the landing count
            if (isAuthority && !hasBurst) Burst();

            base.OnExit();
        }

        /// <summary>
        /// Interrupts need PrioritySkill or higher, so lower-priority states cannot cancel the
        /// dash.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
            => InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Only the direction is sent, and each instance computes rollSpeed from its own move
            // speed stat.
            writer.Write(forwardDirection);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            forwardDirection = reader.ReadVector3();
        }
    }
}
