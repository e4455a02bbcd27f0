using RoR2.UI;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    /// <summary>
    /// The survivor list's display. On the character select screen the model
    /// starts floating above its platform in the flight pose, eases down onto
    /// it, and switches to the standing pose close to the ground.
    /// </summary>
    public class GohanMenuIdle : MonoBehaviour
    {
        /// <summary>Metres above the base the fall starts from.</summary>
        private const float StartHeight = 2.7f;

        /// <summary>Seconds floating before the fall.</summary>
        private const float StartDelay = 0.1f;

        /// <summary>Seconds for the descent itself.</summary>
        private const float FallTime = 2.2f;

        /// <summary>Starting slope of the fall curve.</summary>
        private const float EntrySpeed = 1.6f;

        /// <summary>flyUp value held while descending, scaled by the fall speed.</summary>
        private const float DescentLean = -0.45f;

        /// <summary>Height above the base at which he switches to the standing pose.</summary>
        private const float StandHeight = 0.16f;

        private Animator animator;
        private Transform mover;
        private Vector3   basePosition;
        private bool      floating;
        private bool      standing;
        private bool      landed;
        private float     startTime;
        private float     reportAt = -1f;
        private bool      hasFlying, hasGrounded, hasFlyUp, hasFlyForward, hasMoving;
        private Transform toeL, toeR;

        private void Awake()
        {
            this.animator = this.GetComponent<Animator>();
            // The Animator may sit on a child of the display.
            if (!this.animator) this.animator = this.GetComponentInChildren<Animator>();
            if (this.animator)
            {
                // Only parameters found here are set later. Unity warns when a missing parameter
                // is set.
                foreach (var parameter in this.animator.parameters)
                {
                    switch (parameter.name)
                    {
                        case "isFlying": this.hasFlying = true; break;
                        case "isGrounded": this.hasGrounded = true; break;
                        case "flyUp": this.hasFlyUp = true; break;
                        case "flyForward": this.hasFlyForward = true; break;
                        case "isMoving": this.hasMoving = true; break;
                    }
                }
                foreach (var bone in this.GetComponentsInChildren<Transform>(true))
                {
                    // The toe bones feed only the landing log.
                    if (bone.name == "TOE1_L") this.toeL = bone;
                    else if (bone.name == "TOE1_R") this.toeR = bone;
                }
                // The full-body override layer is switched off so the locomotion pose shows.
                int layer = this.animator.GetLayerIndex("FullBody, Override");
                if (layer >= 0) this.animator.SetLayerWeight(layer, 0f);
            }
        }

        private void Start()
        {
            this.mover      = this.transform;
            this.basePosition = this.mover.position;
            // Game background: the character select screen. Elsewhere the pose plays as-is.
            this.floating    = Object.FindObjectOfType<CharacterSelectController>() != null;
            Log.Info($"Gohan select display: float={this.floating} flightPose={this.hasFlying}");
            this.startTime   = Time.time;
            if (this.floating)
            {
                this.mover.position = this.basePosition + Vector3.up * StartHeight;
                // Lean 1 gives flyUp of −0.45 at the top.
                this.SetPose(false);

                // Apply the flight pose right away rather than a frame later.
                if (this.animator)
                {
                    // Evaluates the pose now without advancing animation time.
                    this.animator.Update(0f);
                }
            }
            else
            {
                // Off the select screen, both flags are set, so Update never drives the pose.
                this.standing = true;
                this.landed   = true;
            }
        }

        /// <summary>
        /// Drives the locomotion parameters the controller has: flight with
        /// flyUp scaled by lean while in the air, grounded once standing.
        /// </summary>
        private void SetPose(bool stand, float lean = 1f)
        {
            if (!this.animator)
                return;

            if (this.hasFlying)   this.animator.SetBool("isFlying", !stand);
            if (this.hasGrounded) this.animator.SetBool("isGrounded", stand);
            if (this.hasMoving)   this.animator.SetBool("isMoving", false);
            if (this.hasFlyUp)    this.animator.SetFloat("flyUp", stand ? 0f : DescentLean * lean);
            if (this.hasFlyForward) this.animator.SetFloat("flyForward", 0f);
        }

        /// <summary>Fall progress: 0 before the fall starts, 1 at the ground.</summary>
        private float Progress
        {
            get
            {
                // For example, 1.2 s after start gives (1.2 − 0.1) / 2.2 = 0.5.
                float linear = (Time.time - this.startTime - StartDelay) / FallTime;
                return Mathf.Clamp01(linear);
            }
        }

        /// <summary>
        /// Height above the base for fall progress p: a cubic from StartHeight
        /// down to 0 that leaves the top at EntrySpeed's slope and lands with
        /// zero speed.
        /// </summary>
        private static float Height(float p)
        {
            float p2 = p * p;
            float p3 = p2 * p;
            // Height(0) is 2.7, Height(1) is 0, and the slope is 0 at the ground. Midway,
            // Height(0.5) is 2.7 × 0.3 = 0.81.
            return StartHeight * (2f * p3 - 3f * p2 + 1f - EntrySpeed * (p3 - 2f * p2 + p));
        }

        /// <summary>The fall speed relative to its starting speed: 1 at the top, 0 at the ground.</summary>
        private static float SpeedFraction(float p)
        {
            // The slope's magnitude divided by StartHeight is 1.6 at the top and 0 at the ground.
            // At p = 0.5 it is 1.1, giving a fraction of about 0.69.
            float dH = -(6f * p * p - 6f * p) + EntrySpeed * (3f * p * p - 4f * p + 1f);
            return Mathf.Clamp01(dH / EntrySpeed);
        }

        private void Update()
        {
            if (!this.floating || this.standing)
                return;

            float p = this.Progress;
            // Close to the ground, switch to the standing pose.
            if (Height(p) <= StandHeight)
            {
                // This stops Update only. LateUpdate keeps lowering him until progress reaches 1.
                this.standing = true;
                this.SetPose(true);
            }
            else
            {
                this.SetPose(false, SpeedFraction(p));
            }
        }

        private void LateUpdate()
        {
            if (!this.floating || !this.mover)
                return;

            if (this.landed)
            {
                // Fires once, then reportAt returns to −1.
                if (this.reportAt > 0f && Time.time >= this.reportAt && this.toeL && this.toeR)
                {
                    this.reportAt = -1f;
                    Log.Info($"Gohan select display landed: toes " +
                        $"{this.toeL.position.y - this.basePosition.y:F3} / " +
                        $"{this.toeR.position.y - this.basePosition.y:F3} m above the floor, " +
                        $"scale {this.mover.lossyScale.y:F2}");
                }
                return;
            }

            float p = this.Progress;
            // Clamped so he is never placed below the base.
            this.mover.position = this.basePosition + Vector3.up * Mathf.Max(0f, Height(p));

            if (p >= 1f)
            {
                this.landed = true;
                // Snapped exactly onto the base at landing.
                this.mover.position = this.basePosition;
                // The landing pose writes a few frames later than this; read after.
                this.reportAt = Time.time + 0.8f;
                this.PlantedFeet();
            }
        }

        /// <summary>A small bolt burst at his feet on landing.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PlantedFeet()
        {
            GohanSZBoltBurst.TryCreate(this.basePosition + Vector3.up * StartDelay, Vector3.up, 0.7f, 6);
        }
    }
}
