/*
 * Plays a short hop after a landed kick. It fixes a flattened facing, starts a procedural flip,
 * launches the body back and up, and after 0.18 s returns to the main state. On exit, the flight
 * controller is told whether the body was flying before the kick. direction and wasFlying must be
 * set before entry and are the only serialised fields.
 */
using EntityStates;
using EvriNia.Survivors.Gohan.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    /// <summary>
    /// The kick follow-through: a hop back and up off the target with a
    /// procedural flip, then flight is restored if it was active.
    /// </summary>
    public class BeastKickFlip : BaseSkillState
    {
        public Vector3 direction;
        public bool wasFlying;
        private const float duration = 0.18f;
        private const float flipTime = 0.52f;

        private Vector3 flat;

        public override void OnEnter()
        {
            base.OnEnter();

            flat = direction;
            flat.y = 0f;
            // A near-vertical direction has no usable horizontal part, so the current facing, or
            // the transform's forward, is used instead.
            if (flat.sqrMagnitude < 0.01f)
                flat = characterDirection ? characterDirection.forward : transform.forward;
            flat.Normalize();
            if (characterDirection) characterDirection.forward = flat;

            PlayCrossfade("FullBody, Override", "Empty", 0.12f);

            Transform modelTransform = GetModelTransform();
            GohanProceduralMotion motion = modelTransform
                ? modelTransform.GetComponent<GohanProceduralMotion>() : null;
            // The axis is horizontal and perpendicular to flat, so the model turns end over end
            // along its facing. The flip is given 0.52 s, while the state lasts 0.18 s.
            if (motion) motion.StartFlip(Vector3.Cross(Vector3.up, flat), flipTime);

            if (isAuthority && characterMotor)
            {
                characterMotor.Motor.ForceUnground(0.1f);
                // Only the authority sets velocity: 9 back and 15 up.
                characterMotor.velocity = -flat * 9f + Vector3.up * 15f;
            }

            if (NetworkServer.active)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.25f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterDirection) characterDirection.forward = flat;

            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // hand back to the flight controller, which knows whether we were flying
            if (isAuthority && characterBody)
            {
                GohanFlightController flightCtrl =
                    characterBody.GetComponent<GohanFlightController>();
                // Runs on every exit, including interrupts, which this state accepts at any
                // priority.
                if (flightCtrl) flightCtrl.AfterKickFlip(wasFlying);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
            => InterruptPriority.Any;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The write order must match the read order in OnDeserialize.
            writer.Write(direction);
            writer.Write(wasFlying);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
            wasFlying = reader.ReadBoolean();
        }
    }
}
