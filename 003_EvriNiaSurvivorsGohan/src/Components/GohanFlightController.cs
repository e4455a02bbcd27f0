using EntityStates;
using EvriNia.Survivors.Gohan.SkillStates;
using RoR2;
using RoR2.CharacterAI;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.Components
{
    // Flight. Hold jump in mid air once all jumps are spent, or right after a Kick Flip.
    // After a Kick Flip out of flight, flight control pauses for a short coast window.
    public class GohanFlightController : MonoBehaviour
    {
        void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            input = GetComponent<InputBankTest>();
        }

        void Start()
        {
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            flightMachine = EntityStateMachine.FindByCustomName(gameObject, "Flight");
        }

        public bool isFlying
        {
            get
            {
                // The authority answers from its own flag. Other copies infer flight from the
                // state the authority pushed to the "Flight" machine.
                if (body && body.hasEffectiveAuthority) return flying;
                return flightMachine && flightMachine.state is GohanFlying;
            }
        }

        public Vector3 netVelocity { get; private set; }
        public bool netGrounded { get; private set; } = true;

        // The authority reads velocity and grounding straight from the motor. Other copies rebuild their velocity
        // from position changes and guess grounding with a short raycast below the feet, unless they are flying
        // or rising.
        void Update()
        {
            if (!body) return;
            // Floored so the position-difference division below never divides by zero.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            Vector3 position = transform.position;
            if (body.hasEffectiveAuthority && motor)
            {
                netVelocity = motor.velocity;
                netGrounded = motor.isGrounded;
            }
            else
            {
                // With no previous position yet, the first frame reports zero velocity.
                Vector3 vel = hasLastPosition ? (position - lastPosition) / dt : Vector3.zero;
                // A sqrMagnitude of 100 means 10 units in one frame.
                if ((position - lastPosition).sqrMagnitude > 100f) vel = Vector3.zero; // teleport or position reset
                // Smoothed at a rate of 12 per second, so a 0.02 s frame moves 24% of the way to
                // the new sample.
                netVelocity = Vector3.Lerp(netVelocity, vel, Mathf.Clamp01(dt * 12f));
                bool airbornePose = isFlying || netVelocity.y > 2.5f;
                // The ray starts 0.3 above the feet and reaches 0.65, so ground up to 0.35 below
                // the feet counts.
                netGrounded = !airbornePose && Physics.Raycast(body.footPosition + Vector3.up * 0.3f, Vector3.down, 0.65f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
                bool f = isFlying;
                // Stats are marked dirty whenever the inferred flag flips, as the authority does
                // in BeginFlight and Land.
                if (f != remoteWasFlying) { remoteWasFlying = f; body.MarkAllStatsDirty(); }
            }
            lastPosition = position;
            hasLastPosition = true;
        }

        void SyncFlightState()
        {
            if (!flightMachine) return;
            bool stateFlying = flightMachine.state is GohanFlying;
            if (flying && !stateFlying)
                flightMachine.SetNextState(new GohanFlying());
            else if (!flying && stateFlying)
                flightMachine.SetNextStateToMain();
        }

        void FixedUpdate()
        {
            if (!body || !motor || !input || !body.hasEffectiveAuthority) return;
            SyncFlightState();
            // True only while the body machine is in its main state, so take-off, landing and
            // steering all wait while another body state runs.
            bool onGround = bodyMachine && bodyMachine.state is GenericCharacterMain;
            if (motor.isGrounded)
            {
                // Touching ground while another body state runs keeps the flag set, so landing
                // waits for the main state.
                if (flying && onGround) Land();
                holdTime = 0f;
                freeTakeOff = false;
                return;
            }
            // Hold jump in mid air to start, once every jump is used up or a Kick Flip granted a free take-off.
            if (!flying && onGround && input.jump.down && (motor.jumpCount >= body.maxJumpCount || freeTakeOff))
            {
                // The else branch resets the timer, so the 0.22 s must be one unbroken hold.
                holdTime += Time.fixedDeltaTime; if (holdTime >= HoldToFly) TakeOff();
            }
            else holdTime = 0f;

            // Outside the main body state the coast timer does not tick either.
            if (!flying || !onGround) return;

            // right after a Kick Flip, flight control stays off for the coast window
            if (coastTime > 0f) { coastTime -= Time.fixedDeltaTime; return; }

            // flies straight along camera, speed scales w/ how steep he looks
            Vector3 look = input.aimDirection;
            Vector3 horiz = new Vector3(look.x, 0f, look.z);
            Vector3 move = input.moveVector;
            // alignment with motion gates the climb AND the speed: sideways move vs forward gaze nets ~nothing.
            float aim = 0f;
            if (horiz.sqrMagnitude > 0.0001f && move.sqrMagnitude > 0.01f)
            {
                float alignment = Vector3.Dot(move, horiz.normalized);
                // Example: look.y 0.5, moveSpeed 8 and alignment 1 give 0.5 × 8 × 1.25 = 5 upward.
                // Looking down gives a negative aim, which descends.
                if (alignment > 0.1f) aim = look.y * body.moveSpeed * 1.25f * alignment;
            }
            // holding jump aloft keeps at least a steady climb
            if (input.jump.down)
                aim = Mathf.Max(aim, HeldRise);
            Vector3 v = motor.velocity;
            // Physics.gravity.y is negative, so each tick starts one gravity step above aim.
            v.y = aim - Physics.gravity.y * Time.fixedDeltaTime;
            motor.velocity = v;
        }

        // Called after a Kick Flip. Mid-flight it resumes flight and starts the coast window; otherwise it allows
        // a free take-off on the next held jump.
        public void AfterKickFlip(bool wasFlying)
        {
            // A Kick Flip that ends on the ground grants nothing.
            if (motor && motor.isGrounded) return;
            if (wasFlying)
            {
                if (!flying) BeginFlight(false);              // resumes the flight that the dodge interrupted
                coastTime = CoastWindow;
            }
            else freeTakeOff = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void TakeOff() => BeginFlight(true);

        void BeginFlight(bool burst)
        {
            // Any take-off spends a pending free take-off.
            freeTakeOff = false;
            flying = true;
            SyncFlightState();
            body.MarkAllStatsDirty();
            if (!burst) return;
            // only a real take-off gets the bolt burst
            GohanSZBoltBurst.Create(body.footPosition + Vector3.up * 0.3f, Vector3.down, 1.4f, 9);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Land()
        {
            flying = false;
            SyncFlightState();
            body.MarkAllStatsDirty();
        }

        bool flying;
        RoR2.EntityStateMachine flightMachine;
        public int airFighterStacks;
        [NonSerialized] public bool airFighterLoggedFlying;
        bool remoteWasFlying;
        Vector3 lastPosition;
        bool hasLastPosition;
        CharacterBody body;
        CharacterMotor motor;
        InputBankTest input;
        EntityStateMachine bodyMachine;
        float holdTime;
        bool freeTakeOff;
        float coastTime;
        const float HoldToFly = 0.22f;
        const float HeldRise = 14f;
        const float CoastWindow = 0.25f;
    }
}
