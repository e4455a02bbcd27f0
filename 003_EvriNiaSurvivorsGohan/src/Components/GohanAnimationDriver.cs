/*
 * Drives the character's Animator from movement and flight each frame, and fades the two override
 * layers in and out. Awake caches the animator and the parent motor, body and flight controller,
 * and records which optional parameters the controller has. Update sets the damped ground-speed
 * and playback floats, then moves each override layer's weight toward 1 while it plays an attack
 * state and toward 0 once it has returned to "Empty". LateUpdate sets the movement booleans,
 * vertical speed and the flight blend floats. Velocity and grounded state come from the flight
 * controller when one is found and from the motor otherwise.
 */
using UnityEngine;
using RoR2;

namespace EvriNia.Survivors.Gohan.Components
{
    public class GohanAnimationDriver : MonoBehaviour
    {
        /// <summary>
        /// Hash of the idle state that each override layer returns to once an attack ends. Reaching
        /// it starts the fade-out.
        /// </summary>
        private static readonly int EmptyState = Animator.StringToHash("Empty");
        private static readonly int GroundSpeedHash = Animator.StringToHash("groundSpeed");
        private static readonly int GroundPlaybackHash = Animator.StringToHash("groundPlayback");
        /// <summary>
        /// Weight per second. A layer goes from 0 to full in about 0.07 s. LateUpdate also divides
        /// vertical speed by this value for flyUp.
        /// </summary>
        private const float AttackFadeInSpeed = 14f;
        /// <summary>
        /// Weight per second. A layer fades from full to zero in about 0.29 s.
        /// </summary>
        private const float RecoveryFadeOutSpeed = 3.4f;
        /// <summary>
        /// Horizontal speed that maps to a groundSpeed of 1. UpdateGroundBlend clamps the result to
        /// 1.5, which it reaches at 10.5.
        /// </summary>
        private const float ReferenceRunSpeed = 7f;
        private const float GroundSpeedDamp = 0.12f;
        /// <summary>
        /// Damping time for groundPlayback. LateUpdate also uses this value as the isMoving
        /// threshold, a fraction of move speed.
        /// </summary>
        private const float PlaybackDamp = 0.15f;
        private const float FlyBlendDamp = 0.25f;

        private Animator animator;
        private CharacterMotor motor;
        private CharacterBody body;
        private GohanFlightController flight;
        private int[] overrideLayers;

        /// <summary>
        /// These flags let the optional floats be set only when the controller defines them. The
        /// presence of flyUp gates both flyUp and flyForward.
        /// </summary>
        private bool hasFlyingParam;
        private bool hasFlyBlendParams;
        private bool hasGroundParams;

        private void Awake()
        {
            animator = GetComponent<Animator>();
            motor = GetComponentInParent<CharacterMotor>();
            body = GetComponentInParent<CharacterBody>();
            flight = GetComponentInParent<GohanFlightController>();
            if (animator)
            {
                foreach (AnimatorControllerParameter p in animator.parameters)
                {
                    if (p.name == "isFlying") hasFlyingParam = true;
                    else if (p.name == "flyUp") hasFlyBlendParams = true;
                    else if (p.name == "groundSpeed") hasGroundParams = true;
                }
                // GetLayerIndex gives -1 for a layer the controller lacks, and Update skips it.
                overrideLayers = new int[] { animator.GetLayerIndex("Gesture, Override"), animator.GetLayerIndex("FullBody, Override") };
            }
        }

        private void Update()
        {
            if (!animator) return;
            UpdateGroundBlend();
            if (overrideLayers == null) return;
            foreach (int layer in overrideLayers)
            {
                if (layer < 0) continue;
                // During a transition the destination state is checked, so the fade starts as soon
                // as a crossfade to "Empty" begins.
                AnimatorStateInfo info = animator.IsInTransition(layer) ? animator.GetNextAnimatorStateInfo(layer) : animator.GetCurrentAnimatorStateInfo(layer);
                bool recovering = info.shortNameHash == EmptyState;
                float current = animator.GetLayerWeight(layer);
                float speed = recovering ? RecoveryFadeOutSpeed : AttackFadeInSpeed;
                animator.SetLayerWeight(layer, Mathf.MoveTowards(current, recovering ? 0f : 1f, speed * Time.deltaTime));
            }
        }

        private Vector3 Velocity()
        {
            // While no flight controller is cached, one is looked up again on each call, so a
            // controller found later is used.
            if (!flight) flight = GetComponentInParent<GohanFlightController>();
            return flight ? flight.netVelocity : motor.velocity;
        }

        private bool Grounded()
        {
            if (!flight) flight = GetComponentInParent<GohanFlightController>();
            return flight ? flight.netGrounded : motor.isGrounded;
        }

        private void UpdateGroundBlend()
        {
            if (!hasGroundParams || !motor) return;
            Vector3 velocity = Velocity();
            velocity.y = 0f;
            float ground = velocity.magnitude;
            // Zero while airborne. On the ground, for example, 3.5 gives 0.5.
            float target = Grounded() ? Mathf.Clamp(ground / ReferenceRunSpeed, 0f, 1.5f) : 0f;
            animator.SetFloat(GroundSpeedHash, target, GroundSpeedDamp, Time.deltaTime);

            // Reaches full effect once the damped groundSpeed passes 0.6, so the playback rate
            // stays near 1 around standstill.
            float staticBlend = Mathf.Clamp01(animator.GetFloat(GroundSpeedHash) / 0.6f);
            // Playback scales with speed to the power 0.6, within 0.75 to 2. For example, at 14
            // the ratio is 2 and the slope is about 1.52. The 0.01 floor keeps Pow off zero.
            float slope = Mathf.Clamp(Mathf.Pow(Mathf.Max(ground, 0.01f) / ReferenceRunSpeed, 0.6f), 0.75f, 2f);
            animator.SetFloat(GroundPlaybackHash, Mathf.Lerp(1f, slope, staticBlend), PlaybackDamp, Time.deltaTime);
        }

        private void LateUpdate()
        {
            if (!animator || !motor) return;
            Vector3 velocity = Velocity();
            Vector3 groundVelocity = velocity;
            groundVelocity.y = 0f;
            // Zero when there is no body or its move speed is near zero, which avoids dividing by
            // zero.
            float speedFraction = body && body.moveSpeed > 0.01f
                ? groundVelocity.magnitude / body.moveSpeed
                : 0f;

            animator.SetBool("isMoving", speedFraction > PlaybackDamp);
            animator.SetFloat("upSpeed", velocity.y);
            animator.SetBool("isGrounded", Grounded());
            if (hasFlyingParam)
            {
                if (!flight) flight = GetComponentInParent<GohanFlightController>();
                animator.SetBool("isFlying", flight && flight.isFlying);
            }
            if (hasFlyBlendParams)
            {
                // For example, rising at 7 gives 0.5, and anything at 14 or faster saturates at
                // ±1.
                float vertical = Mathf.Clamp(velocity.y / AttackFadeInSpeed, -1f, 1f);
                Vector3 facing = transform.forward;
                facing.y = 0f;
                float forward = 0f;
                // Forward uses the model's facing flattened onto the ground. It is skipped when
                // that facing is nearly vertical, since normalizing it would be unstable.
                if (body && body.moveSpeed > 0.01f && facing.sqrMagnitude > 0.001f)
                    forward = Mathf.Clamp(Vector3.Dot(groundVelocity, facing.normalized) / body.moveSpeed, -1f, 1f);
                animator.SetFloat("flyUp", vertical, FlyBlendDamp, Time.deltaTime);
                animator.SetFloat("flyForward", forward, FlyBlendDamp, Time.deltaTime);
            }
        }
    }
}
