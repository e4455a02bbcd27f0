/*
 * Layers procedural motion on top of a character rig's current pose: ground lean and banking,
 * flight pitch and roll, a slow-flight hover bob, aim-driven chest, neck and head turning, a
 * landing dip with two-bone leg IK, and spring-driven hair ribbons. The constructor finds bones by
 * name once and builds the leg and hair structures. TickBody takes velocity and grounded state
 * from a GohanFlightController's networked values when the body has one, otherwise from the motor,
 * poses the upper body, and stores grounded state and vertical speed. TickLate reads those stored
 * values for the landing dip and then runs the hair, so TickBody has to run first each frame. Most
 * offsets are multiplied onto or added to whatever the bones hold when called.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // Enhances the animations.
    public class GohanSecondaryMotion
    {
        /// <summary>
        /// Ground lean and bank limits are in degrees. Lean comes from speed as a fraction of run
        /// speed plus forward acceleration.
        /// </summary>
        private const float GroundLeanFromSpeed = 5f;
        private const float GroundLeanFromAccel = 0.9f;
        private const float GroundLeanMax = 16f;
        private const float GroundBankPerTurn = 0.045f;
        private const float GroundBankMax = 10f;
        private const float FlightPitchMax = 18f;
        private const float FlightBankMax = 22f;
        private const float FlightBankPerTurn = 0.08f;
        private const float FlightClimbMax = 60f;
        /// <summary>
        /// Smooth time in seconds for the ground lean only; flight pitch and roll use 0.25 and 0.2
        /// inline.
        /// </summary>
        private const float LeanSmoothTime = 0.12f;

        private const float HoverBobHeight = 0.045f;
        private const float HoverBobSpeed = 2.1f;

        private const float AimPitchMax = 55f;
        /// <summary>
        /// Fractions of the aim pitch given to SPINE2, NECK and HEAD, 90% in total. AimHeadShare is
        /// also the lowest flight climb weight, and AimNeckShare the lowest landing strength.
        /// </summary>
        private const float AimChestShare = 0.30f;
        private const float AimNeckShare = 0.25f;
        private const float AimHeadShare = 0.35f;
        private const float HeadYawMax = 55f;
        private const float AimFadeSpeed = 6f;
        private const float LandDipDuration = 0.32f;
        private const float LandDipDepth = 0.13f;
        /// <summary>
        /// Falls slower than 5 trigger no dip; falls of 28 or faster give full strength.
        /// </summary>
        private const float LandMinFallSpeed = 5f;
        private const float LandFullFallSpeed = 28f;

        private const float HairStiffness = 60f;
        private const float HairDamping = 0.6f;
        private const float HairMaxAngle = 3f;
        private const float HairGravity = 0.2f;

        private readonly Transform root;
        private readonly CharacterBody body;
        private readonly CharacterMotor motor;
        /// <summary>
        /// Looked up lazily on each tick until found, so it cannot be readonly.
        /// </summary>
        private GohanFlightController netSource;

        private readonly Transform waist, spine1, spine2, neck, head;
        private readonly Leg legL, legR;

        private float leanPitch, leanPitchVel, leanRoll, leanRollVel;
        private float flyPitch, flyPitchVel, flyRoll, flyRollVel;
        private float guardWeight;
        private Vector3 lastVelocity, lastForward;
        private float turnRate;

        private float aimWeight;

        private float hoverTime;
        private float hoverWeight;

        /// <summary>
        /// Negative means no landing dip is playing.
        /// </summary>
        private float landTimer = -1f;
        private float landStrength;
        private bool wasGrounded = true;
        /// <summary>
        /// Most negative vertical speed seen while airborne; reset to zero whenever grounded.
        /// </summary>
        private float airMinVelocityY;
        /// <summary>
        /// Handed from TickBody to TickLate.
        /// </summary>
        private bool tickGrounded;
        private float tickVelocityY;

        private readonly List<HairChain> hair = new List<HairChain>();

        public GohanSecondaryMotion(Transform modelRoot, CharacterBody body, CharacterMotor motor)
        {
            root = modelRoot;
            this.body = body;
            this.motor = motor;
            Transform chestBandPack = null, backpackTip = null, hair1 = null, thighL = null, thighR = null, toeL = null, toeR = null;
            // Inactive children are included. If a name repeats, the last match found wins.
            foreach (Transform t in modelRoot.GetComponentsInChildren<Transform>(true))
            {
                switch (t.name)
                {
                    case "WAIST": waist = t; break;
                    case "SPINE1": spine1 = t; break;
                    case "SPINE2": spine2 = t; break;
                    case "NECK": neck = t; break;
                    case "HEAD": head = t; break;
                    case "HAIR": hair1 = t; break;
                    case "THIGH_L": thighL = t; break;
                    case "THIGH_R": thighR = t; break;
                    case "TOE1_L": toeL = t; break;
                    case "TOE1_R": toeR = t; break;
                }
            }

            legL = MakeLeg(thighL, toeL);
            legR = MakeLeg(thighR, toeR);

            if (hair1)
            {
                // Each direct child of HAIR starts a ribbon, followed down through the first child
                // whose name begins with "HAIR". Single-bone ribbons are dropped because a bone
                // needs a child to aim at.
                foreach (Transform ribbon1 in hair1)
                {
                    var chain = new List<Transform>();
                    for (Transform b = ribbon1; b && b.name.StartsWith("HAIR"); )
                    {
                        chain.Add(b);
                        Transform next = null;
                        foreach (Transform child in b)
                            if (child.name.StartsWith("HAIR")) { next = child; break; }
                        b = next;
                    }
                    if (chain.Count >= 2) hair.Add(BuildChain(chain.ToArray()));
                }
            }

            // Seeded so the first turn measurement starts from the model's real facing.
            lastForward = Flat(modelRoot.forward);
        }

        private static HairChain BuildChain(Transform[] bones)
        {
            int n = bones.Length;
            var ch = new HairChain
            {
                bones = bones,
                pos = new Vector3[n],
                prev = new Vector3[n],
                length = new float[n],
                rest = new Quaternion[n],
                lastWritten = new Quaternion[n],
            };
            // length[i] is the distance from bone i to bone i+1, and the last entry stays 0. rest
            // and lastWritten both hold the pose at construction.
            for (int i = 0; i < n; i++)
            {
                ch.rest[i] = bones[i].localRotation;
                ch.lastWritten[i] = bones[i].localRotation;
                if (i + 1 < n) ch.length[i] = Vector3.Distance(bones[i].position, bones[i + 1].position);
            }
            return ch;
        }
        
        /// <summary>
        /// The knee is the ancestor of the toe whose parent is the thigh; thigh, shin, foot, toe
        /// gives the shin. If the toe's parent is the thigh or the toe is not under it, the knee
        /// stays null and the leg is invalid.
        /// </summary>
        private static Leg MakeLeg(Transform thigh, Transform toe)
        {
            var leg = new Leg { thigh = thigh, toe = toe };
            if (thigh && toe)
                for (Transform p = toe.parent; p && p != thigh; p = p.parent)
                    if (p.parent == thigh) { leg.knee = p; break; }
            return leg;
        }
        
        /// <summary>
        /// Near-vertical vectors have no usable horizontal part and fall back to world forward.
        /// </summary>
        private static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            return v.sqrMagnitude > 0.0001f ? v.normalized : Vector3.forward;
        }

        // Primary movement system.
        public void TickBody(float dt, bool suppressBody, bool flying)
        {
            if (!root || dt <= 0f) return;

            // Networked motion source, when present.
            if (!netSource && body) netSource = body.GetComponent<GohanFlightController>();
            Vector3 velocity = netSource ? netSource.netVelocity : motor ? motor.velocity : Vector3.zero;
            // Acceleration from the change in velocity.
            Vector3 acceleration = (velocity - lastVelocity) / dt;
            lastVelocity = velocity;
            // Without a controller or a motor the character counts as grounded.
            bool grounded = netSource ? netSource.netGrounded : !motor || motor.isGrounded;
            
            Vector3 forward = Flat(root.forward);
            Vector3 right = Vector3.Cross(Vector3.up, forward);
            float turned = Vector3.SignedAngle(lastForward, forward, Vector3.up);
            lastForward = forward;
            // Turn rate in degrees per second, smoothed with factor dt*12; at 60 fps each tick
            // moves it 20% toward the new value.
            turnRate = Mathf.Lerp(turnRate, turned / dt, Mathf.Clamp01(dt * 12f));
            Vector3 flatVel = new Vector3(velocity.x, 0f, velocity.z);
            // Speeds are normalized by this; 7 is used when the body is missing or moveSpeed is
            // near zero.
            float runSpeed = body && body.moveSpeed > 0.01f ? body.moveSpeed : 7f;

            // When suppressed, pose changes are skipped but grounded state and vertical speed are
            // still stored, so landing tracking keeps going.
            if (!suppressBody)
            {
                LeanAndBank(dt, grounded, flying, flatVel, acceleration, forward, right, runSpeed, velocity.y);
                Hover(dt, flying, flatVel.magnitude / runSpeed);
                AimLook(dt, forward, right);
            }

            tickGrounded = grounded;
            tickVelocityY = velocity.y;
        }
        
        // Applies the landing dip and the hair motion.
        public void TickLate(float dt, bool suppressBody)
        {
            if (!root || dt <= 0f) return;
            Landing(dt, tickGrounded, tickVelocityY, Flat(root.forward), suppressBody);
            Hair(dt);
        }
        
        // Torso lean on the ground and body pitch/bank in flight.
        private void LeanAndBank(float dt, bool grounded, bool flying, Vector3 flatVel,
                                 Vector3 accel, Vector3 forward, Vector3 right,
                                 float runSpeed, float verticalSpeed)
        {
            // Guard weight reaches full in 0.2 s. At full guard, ground lean drops to 15% and
            // flight tilt to 30%.
            bool charging = body && GohanBuffs.guardBuff && body.HasBuff(GohanBuffs.guardBuff);
            guardWeight = Mathf.MoveTowards(guardWeight, charging ? 1f : 0f, dt * 5f);
            float sway = 1f - 0.85f * guardWeight;
            float backdrop = 1f - 0.7f * guardWeight;
            
            float pitchTarget = 0f, rollTarget = 0f;
            if (grounded)
            {
                float forwardSpeed = Vector3.Dot(flatVel, forward) / runSpeed;
                float forwardAccel = Vector3.Dot(new Vector3(accel.x, 0f, accel.z), forward);
                // Example: run speed 7, moving forward at 7 with no acceleration gives 5 degrees;
                // accelerating at 10 adds 9 for 14. Braking bottoms out at -9.6.
                pitchTarget = Mathf.Clamp(forwardSpeed * GroundLeanFromSpeed + forwardAccel * GroundLeanFromAccel,
                                          -GroundLeanMax * 0.6f, GroundLeanMax);
                // Banks against the turn, scaled by speed fraction: turning 90 degrees per second
                // at full speed gives -4.05 degrees.
                rollTarget = Mathf.Clamp(-turnRate * GroundBankPerTurn * Mathf.Clamp01(flatVel.magnitude / runSpeed),
                                         -GroundBankMax, GroundBankMax);
                pitchTarget *= sway;
                rollTarget *= sway;
            }
            // Smoothing runs even when airborne, so lean eases back to zero after leaving the
            // ground.
            leanPitch = Mathf.SmoothDamp(leanPitch, pitchTarget, ref leanPitchVel, LeanSmoothTime, Mathf.Infinity, dt);
            leanRoll = Mathf.SmoothDamp(leanRoll, rollTarget, ref leanRollVel, LeanSmoothTime, Mathf.Infinity, dt);
            // Premultiplied, so the tilt is about world-space right and forward axes on top of the
            // animated pose.
            Transform torso = spine1 ? spine1 : spine2;
            if (torso && (Mathf.Abs(leanPitch) > 0.01f || Mathf.Abs(leanRoll) > 0.01f))
                torso.rotation = Quaternion.AngleAxis(leanPitch, right)
                               * Quaternion.AngleAxis(leanRoll, forward)
                               * torso.rotation;

            float flightPitchTarget = 0f, flightRollTarget = 0f;
            if (flying && !grounded)
            {
                float fwd = Mathf.Clamp(Vector3.Dot(flatVel, forward) / runSpeed, -1f, 1f);
                float strafe = Mathf.Clamp(Vector3.Dot(flatVel, right) / runSpeed, -1f, 1f);
                flightPitchTarget = fwd * FlightPitchMax;
                float fwdSpeed = Mathf.Max(Vector3.Dot(flatVel, forward), 0f);
                // Forward speed is floored at 35% of run speed so rising in place does not read as
                // 90 degrees. Example: run speed 7, no forward motion, rising at 7 gives atan2(7,
                // 2.45), about 71 degrees, clamped to 60.
                float climbAngle = Mathf.Atan2(verticalSpeed, Mathf.Max(fwdSpeed, runSpeed * 0.35f)) * Mathf.Rad2Deg;
                // Weight runs from 0.35 when not moving forward to 1 at two-thirds of run speed;
                // the example above leans back 21 degrees before the guard factor.
                float pitchWeight = Mathf.Lerp(AimHeadShare, 1f, Mathf.Clamp01(fwd * 1.5f));
                flightPitchTarget -= Mathf.Clamp(climbAngle, -FlightClimbMax, FlightClimbMax) * pitchWeight;
                // Turning and strafing both bank; a full-speed strafe right alone gives -13.2
                // degrees.
                flightRollTarget = Mathf.Clamp(-turnRate * FlightBankPerTurn - strafe * FlightBankMax * 0.6f,
                                               -FlightBankMax, FlightBankMax);
                flightPitchTarget *= backdrop;
                flightRollTarget *= backdrop;
            }
            flyPitch = Mathf.SmoothDamp(flyPitch, flightPitchTarget, ref flyPitchVel, 0.25f, Mathf.Infinity, dt);
            flyRoll = Mathf.SmoothDamp(flyRoll, flightRollTarget, ref flyRollVel, 0.2f, Mathf.Infinity, dt);
            if (waist && (Mathf.Abs(flyPitch) > 0.01f || Mathf.Abs(flyRoll) > 0.01f))
            {
                // The waist is rotated about the body's core position, so the whole body tilts
                // around its center instead of the hips.
                var rot = Quaternion.AngleAxis(flyPitch, right) * Quaternion.AngleAxis(flyRoll, forward);
                Vector3 pivot = body ? body.corePosition : waist.position;
                waist.position = pivot + rot * (waist.position - pivot);
                waist.rotation = rot * waist.rotation;
            }
        }
        
        // Hover bob while flying slowly.
        private void Hover(float dt, bool flying, float speedFraction)
        {
            // Full weight when flying at rest, none at or above run speed, changing 2 per second.
            // The bob has amplitude 0.045 and a period of about 3 s.
            float target = flying ? Mathf.Clamp01(1f - speedFraction) : 0f;
            hoverWeight = Mathf.MoveTowards(hoverWeight, target, dt * 2f);
            hoverTime += dt;
            if (waist && hoverWeight > 0.001f)
                waist.position += Vector3.up * Mathf.Sin(hoverTime * HoverBobSpeed) * HoverBobHeight * hoverWeight;
        }
        
        // Chest, neck and head follow the aim direction.
        private void AimLook(float dt, Vector3 forward, Vector3 right)
        {
            InputBankTest input = body ? body.inputBank : null;
            // Aim follow fades out while sprinting and back in at 6 per second.
            bool canAim = input && body && !body.isSprinting;
            aimWeight = Mathf.MoveTowards(aimWeight, canAim ? 1f : 0f, dt * AimFadeSpeed);
            if (aimWeight <= 0.001f || !input) return;

            Vector3 aim = input.aimDirection;
            if (aim.sqrMagnitude < 0.01f) return;
            aim.Normalize();
            // Looking up gives negative pitch, clamped to 55 degrees. Example: aiming 40 degrees
            // up gives -40, split as -12 chest, -10 neck and -14 head.
            float pitch = Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(aim.y, -1f, 1f)) * Mathf.Rad2Deg,
                                      -AimPitchMax, AimPitchMax) * aimWeight;

            if (spine2) spine2.rotation = Quaternion.AngleAxis(pitch * AimChestShare, right) * spine2.rotation;
            if (neck) neck.rotation = Quaternion.AngleAxis(pitch * AimNeckShare, right) * neck.rotation;
            if (head)
            {
                float yaw = Vector3.SignedAngle(forward, Flat(aim), Vector3.up);
                // Head yaw is full up to 110 degrees off facing and fades to zero at 150. Example:
                // 130 degrees gives half share, 55 after clamping, and a turn of 55 × 0.5 × 0.7 =
                // 19.25 degrees.
                float headShare = Mathf.Clamp01((150f - Mathf.Abs(yaw)) / 40f);
                float yawHead = Mathf.Clamp(yaw, -HeadYawMax, HeadYawMax) * aimWeight * headShare;
                head.rotation = Quaternion.AngleAxis(yawHead * 0.7f, Vector3.up)
                              * Quaternion.AngleAxis(pitch * AimHeadShare, right) * head.rotation;
            }
        }

        private void Landing(float dt, bool grounded, float velocityY, Vector3 forward, bool suppressBody)
        {
            // The trigger check must come before the reset below, or the recorded fall speed would
            // already be zero.
            if (!grounded) airMinVelocityY = Mathf.Min(airMinVelocityY, velocityY);
            if (grounded && !wasGrounded && -airMinVelocityY > LandMinFallSpeed)
            {
                // Example: a fall peaking at 16.5 gives (16.5 - 5) / 23 = 0.5. Strength is floored
                // at 0.25.
                landStrength = Mathf.InverseLerp(LandMinFallSpeed, LandFullFallSpeed, -airMinVelocityY);
                landStrength = Mathf.Max(landStrength, AimNeckShare);
                landTimer = 0f;
            }
            if (grounded) airMinVelocityY = 0f;
            wasGrounded = grounded;

            // While suppressed or without a waist the timer does not advance, but landing
            // detection above still runs.
            if (landTimer < 0f || suppressBody || !waist) return;
            landTimer += dt;
            float t = landTimer / LandDipDuration;
            // Leaving the ground ends the dip at once.
            if (t >= 1f || !grounded) { landTimer = -1f; return; }
            // Rises over the first 25% (0.08 s) and falls over the remaining 0.24 s; peak drop is
            // 0.13 × strength.
            float w = t < 0.25f ? Mathf.SmoothStep(0f, 1f, t / 0.25f) : Mathf.SmoothStep(1f, 0f, (t - 0.25f) / 0.75f);
            w *= landStrength;
            // Toe positions are taken before the waist drops, so the IK below pulls the feet back
            // to where they were.
            Vector3 rootToeL = legL.Valid ? legL.toe.position : Vector3.zero;
            Vector3 rootToeR = legR.Valid ? legR.toe.position : Vector3.zero;
            
            // The horizontal right axis serves as the spine's forward bend axis; legs get forward
            // as their bend hint so knees bend forward.
            Vector3 bendHint = Vector3.Cross(Vector3.up, forward);
            waist.position += Vector3.down * LandDipDepth * w;
            if (spine1) spine1.rotation = Quaternion.AngleAxis(12f * w, bendHint) * spine1.rotation;
            if (legL.Valid) SolveLeg(legL, rootToeL, forward);
            if (legR.Valid) SolveLeg(legR, rootToeR, forward);
        }
        
        // Two-bone IK for the legs.
        private static void SolveLeg(Leg leg, Vector3 target, Vector3 bendHint)
        {
            // Law of cosines with the toe as the end point. Example: upper 0.5, lower 0.5,
            // distance 0.8 gives a = 0.4 and a knee offset of 0.3 along the bend side.
            Vector3 root = leg.thigh.position;
            float upper = Vector3.Distance(root, leg.knee.position);
            float lower = Vector3.Distance(leg.knee.position, leg.toe.position);
            if (upper < 0.0001f || lower < 0.0001f) return;

            Vector3 toTarget = target - root;
            // Clamped so a triangle always exists: never shorter than the bone length difference,
            // never past 99.9% of full reach.
            float dist = Mathf.Clamp(toTarget.magnitude,
                                     Mathf.Abs(upper - lower) + 0.0001f,
                                     (upper + lower) * 0.999f);
            Vector3 dir = toTarget.normalized;
            Vector3 side = Vector3.ProjectOnPlane(bendHint, dir);
            // A bend hint parallel to the leg direction gives no side to bend toward, so the leg
            // is left alone.
            if (side.sqrMagnitude < 0.0001f) return;
            side.Normalize();

            float a = (upper * upper - lower * lower + dist * dist) / (2f * dist);
            Vector3 knee = root + dir * a + side * Mathf.Sqrt(Mathf.Max(0f, upper * upper - a * a));
            // The thigh swings the knee onto the solved point, then the knee swings the toe onto
            // the target.
            leg.thigh.rotation = Quaternion.FromToRotation(leg.knee.position - root, knee - root) * leg.thigh.rotation;
            leg.knee.rotation = Quaternion.FromToRotation(
                leg.toe.position - leg.knee.position,
                root + dir * dist - leg.knee.position) * leg.knee.rotation;
        }
        
        // Secondary Anims to Hair.
        private void Hair(float dt)
        {
            // Step capped at 1/30 s so long frames do not overshoot. spring is about 0.63 at 60
            // fps and 0.86 at the cap.
            float h = Mathf.Min(dt, 1f / 30f);
            float spring = 1f - Mathf.Exp(-HairStiffness * h);
            Vector3 gravity = Vector3.down * HairGravity * h * h;

            foreach (HairChain chain in hair)
            {
                Transform[] bones = chain.bones;
                int n = bones.Length;
                // A bone still holding last frame's written rotation has not been re-posed by
                // anything else, so it goes back to rest to keep offsets from accumulating;
                // changed bones keep their new value.
                for (int i = 0; i < n; i++)
                    if (bones[i].localRotation == chain.lastWritten[i])
                        bones[i].localRotation = chain.rest[i];

                for (int i = 0; i + 1 < n; i++)
                {
                    Transform bone = bones[i];
                    Vector3 rest = bones[i + 1].position;
                    // Reset on the first run or when the point lags its rest by over 1 unit, as
                    // after a sudden jump.
                    if (!chain.initialized || (chain.pos[i + 1] - rest).sqrMagnitude > 1f)
                    { chain.pos[i + 1] = rest; chain.prev[i + 1] = rest; }

                    Vector3 p = chain.pos[i + 1];
                    // Verlet step keeping 40% of last frame's motion, then pulled toward rest by
                    // the spring factor.
                    Vector3 velocity = (p - chain.prev[i + 1]) * 0.4f;
                    chain.prev[i + 1] = p;
                    p += velocity + gravity;
                    p = Vector3.Lerp(p, rest, spring);

                    Vector3 toRest = rest - bone.position;
                    Vector3 toP = p - bone.position;
                    if (toRest.sqrMagnitude < 1e-8f || toP.sqrMagnitude < 1e-8f) continue;
                    // Swing limit grows from 1.8 degrees at the root to 3 at the last bending
                    // bone; a two-bone chain stays at 1.8.
                    float stretch = HairMaxAngle * (HairDamping + 0.4f * i / Mathf.Max(1, n - 2));
                    // Bones run root to tip, so rotating bone i moves its children before the next
                    // bone reads its rest position.
                    toP = Vector3.RotateTowards(toRest, toP, stretch * Mathf.Deg2Rad, 0f).normalized * chain.length[i];
                    chain.pos[i + 1] = bone.position + toP;
                    bone.rotation = Quaternion.FromToRotation(toRest, toP) * bone.rotation;
                }

                chain.initialized = true;
                // Recorded for next frame's check of whether anything else changed these bones.
                for (int i = 0; i < n; i++) chain.lastWritten[i] = bones[i].localRotation;
            }
        }

        private struct Leg
        {
            public Transform thigh, knee, toe;
            public bool Valid => thigh && knee && toe;
        }

        /// <summary>
        /// pos and prev are indexed by bone, but index 0 is never simulated because the root
        /// follows its parent.
        /// </summary>
        private class HairChain
        {
            public Transform[] bones;
            public Vector3[] pos, prev;
            public float[] length;
            public Quaternion[] rest, lastWritten;
            public bool initialized;
        }
    }
}
