using RoR2;
using UnityEngine;
using Util = RoR2.Util;

namespace EvriNia.Survivors.Gohan.Components
{
    /// Runtime secondary motion on top of Gohan's authored clips. Two layers:
    ///  - walk/stand while guarding: speed-locked thigh swing and knee bend; footsteps
    ///    from toe contact with a blind-cadence fallback.
    ///  - abilities: windup -> coil -> release -> extend -> recover.
    ///    - Kick (waist): burst toward the aim, hips sink on the coil, spine curls, neck ducks.
    ///    - Beam (waist): brace with a slight forward lean, tremor while charging, and a
    ///      recoil snap after release.
    /// Runs in LateUpdate, after the animator.
    public class GohanProceduralMotion : MonoBehaviour
    {
        const float strideLength = 1.4f;
        const float thighSwing = 13f;
        const float kneeBend = 24f;
        const float kickCoilBack = 10f;
        const float kickLaunchPitch = 32f;
        const float kickExtendPitch = 6f;
        const float kickSpineCurl = 14f;
        const float kickNeckDuck = 10f;
        const float kickImpactSnap = 9f;
        const float kickSink = 0.14f;
        const float beamSink = 0.06f;
        // Beam is a brace, not a lunge: a slight forward lean balanced against the
        // recoil back to upright after release.
        const float beamBraceLean = 5f;
        const float beamTremor = 2.4f;
        const float beamRecoil = 9f;
        const float beamRecoilCharged = 9f;
        // hips are pushed back on release
        const float beamHipPush = 0.09f;

        // Locomotion: toe clearance that counts as lifted / planted.
        const float liftHeight = 0.2f;
        const float plantHeight = 0.09f;

        CharacterBody body;
        CharacterMotor motor;
        Transform waist;
        Transform spine;
        Transform thighL;
        Transform thighR;
        Transform kneeL;
        Transform kneeR;
        Transform toeL;
        Transform toeR;
        Transform spine1;
        Transform spine3;
        Transform neck;

        bool kicking;
        float kickStart;
        float kickWindup;
        float kickLaunch;
        float kickEnd;
        Vector3 kickDir;
        float kickImpactTime = -1f;

        // When set, guard holds the chest but skips the walk cycle.
        public bool guardUpperBody;

        bool beaming;
        float beamStart;
        float beamEnd;
        float beamLevel;
        float beamFireTime = -1f;
        float beamFireCharge;
        Vector3 beamDir;

        Vector3 lastPosition;
        Vector3 velocity;
        float walkBlend;
        float phase;

        float swayTime;
        // Held chest rotation, stored relative to the body rotation.
        Quaternion steadyChest = Quaternion.identity;
        bool steadyReady;
        float steadyWeight;
        const float SteadyFollow = 3f;

        // contact scanner (v2)
        bool liftedL;
        bool liftedR;
        float stepCooldown;
        float cadenceTimer;
        float movingTime;
        bool detectorWorks;

        // Touchdown landing cue fires on fast landings only.
        bool wasGrounded = true;
        float airborneFallSpeed;

        // one-shot flip override
        bool flipping;
        float flipStart;
        float flipDuration;
        Vector3 flipAxis;

        // Basic attack combo clips play on the combat layers (FullBody Override).
        // Arms reach via two-bone IK below; the spine gets small counter-motions only.
        const float ComboIkWeight = 0.18f; // arms follow lightly
        int combatLayer = -1;
        int gestureLayer = -1;
        static readonly int Jab = Animator.StringToHash("Slash1");
        static readonly int Cross = Animator.StringToHash("Slash2");
        static readonly int Finish = Animator.StringToHash("Slash3");
        // aim pitch fed by the attack state; a share of it bends the spine
        public float comboAimPitch;
        // arms reach, chest leans into the swing, and the finish
        // plants the rear foot then drags it
        const float ComboLean = 4f;
        const float ComboFinishLean = 8f;
        GohanSecondaryMotion secondary;
        GohanFlightController flight;

        // Two-bone chains for the combo arms (shoulder -> elbow -> wrist) and the
        // finish leg (thigh -> knee -> TOE1_R).
        Animator combatAnimator;
        Limb leftArm;
        Limb rightArm;
        Limb rightLeg;

        void Awake()
        {
            body = GetComponentInParent<CharacterBody>();
            motor = GetComponentInParent<CharacterMotor>();
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                switch (t.name)
                {
                    case "WAIST": waist = t; break;
                    case "SPINE2": spine = t; break;
                    case "SPINE1": spine1 = t; break;
                    case "SPINE3": spine3 = t; break;
                    case "NECK": neck = t; break;
                    case "THIGH_L": thighL = t; break;
                    case "THIGH_R": thighR = t; break;
                    case "TOE1_L": toeL = t; break;
                    case "TOE1_R": toeR = t; break;
                }
            }

            BindCombatRig();
            kneeL = FindKnee(thighL, toeL);
            kneeR = FindKnee(thighR, toeR);
            lastPosition = transform.position;
            flight = GetComponentInParent<GohanFlightController>();
            secondary = new GohanSecondaryMotion(transform, body, motor);
        }

        // The knee is the chain bone between thigh and toe closest to half the leg length.
        static Transform FindKnee(Transform thigh, Transform toe)
        {
            if (!thigh || !toe) return null;
            float halfLeg = Vector3.Distance(thigh.position, toe.position) * 0.5f;
            Transform best = null;
            float bestGap = float.MaxValue;
            // Walks from the toe's parent up to, but excluding, the thigh. Returns null when
            // nothing lies between them.
            for (var bone = toe.parent; bone && bone != thigh; bone = bone.parent)
            {
                float gap = Mathf.Abs(Vector3.Distance(thigh.position, bone.position) - halfLeg);
                if (gap < bestGap)
                {
                    bestGap = gap;
                    best = bone;
                }
            }
            return best;
        }

        /// Kick: windup, launch end and end times, relative to now.
        public void StartKick(Vector3 direction, float windup, float launchEnd, float end)
        {
            if (direction.sqrMagnitude < 0.001f) direction = transform.forward;
            kickDir = direction.normalized;
            kickWindup = Mathf.Max(0.01f, windup);
            // Each phase ends at least 0.05 s after the previous one, so no Smooth range
            // collapses. Passing all zeros gives 0.01, 0.06 and 0.11 s.
            kickLaunch = Mathf.Max(kickWindup + 0.05f, launchEnd);
            kickEnd = Mathf.Max(kickLaunch + 0.05f, end);
            kickStart = Time.time;
            kickImpactTime = -1f;
            kicking = true;
        }

        /// Kick connected: adds a short impact snap.
        public void KickImpact()
        {
            if (kicking) kickImpactTime = Time.time;
        }

        /// Kick cancelled.
        public void StopKick() { kicking = false; }

        // --- basic beam: body brace during the channel ---
        public void StartBeamCharge(Vector3 direction)
        {
            beamDir = direction.sqrMagnitude > 0.001f ? direction.normalized : transform.forward;
            beamStart = Time.time;
            beamFireTime = -1f;
            beamLevel = 0f;
            beaming = true;
        }

        /// Charge level 0..1 (tremor strength) and the current aim.
        public void SetBeamCharge(float level, Vector3 direction)
        {
            beamLevel = Mathf.Clamp01(level);
            if (direction.sqrMagnitude > 0.001f) beamDir = direction.normalized;
        }

        /// Beam left the muzzle: the brace stays planted over the release window,
        /// with a recoil snap scaled by charge.
        public void BeamFired(float charge, float duration, Vector3 direction)
        {
            if (!beaming) StartBeamCharge(direction);
            if (direction.sqrMagnitude > 0.001f) beamDir = direction.normalized;
            beamFireCharge = Mathf.Clamp01(charge);
            beamFireTime = Time.time;
            beamEnd = Time.time + Mathf.Max(0.3f, duration) + liftHeight;
        }

        /// <summary>
        /// Only a beam that never fired stops here. After firing, the brace runs until beamEnd so
        /// the recoil is not cut off.
        /// </summary>
        public void StopBeam() { if (beamFireTime < 0f) beaming = false; }

        /// sideAxis is the body's world-space side at trigger time.
        public void StartFlip(Vector3 sideAxis, float duration)
        {
            if (sideAxis.sqrMagnitude < 0.001f) sideAxis = transform.right;
            flipAxis = sideAxis.normalized;
            flipDuration = Mathf.Max(0.1f, duration);
            flipStart = Time.time;
            flipping = true;
        }

        // Combat layers and the IK chains used by the combo.
        void BindCombatRig()
        {
            combatAnimator = GetComponent<Animator>();
            if (!combatAnimator || !combatAnimator.runtimeAnimatorController) return;
            combatLayer = combatAnimator.GetLayerIndex("FullBody, Override");
            gestureLayer = combatAnimator.GetLayerIndex("Gesture, Override");
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "WRIST_L" || t.name == "WRIST_R")
                {
                    var upper = t.parent;
                    // A wrist binds only under an ELBOW_ bone with a parent. Unbound limbs keep
                    // null transforms, which Reach and Flip check before use.
                    if (!upper || !upper.parent || !upper.name.StartsWith("ELBOW_")) continue;
                    var limb = new Limb { root = upper.parent, joint = upper, tip = t };
                    if (t.name == "WRIST_L") leftArm = limb; else rightArm = limb;
                }
                // The leg chain binds only when TOE1_R sits exactly two levels under THIGH_R.
                if (t.name == "TOE1_R" && t.parent && t.parent.parent && t.parent.parent.name == "THIGH_R")
                {
                    rightLeg = new Limb { root = t.parent.parent, joint = t.parent, tip = t };
                }
            }
        }

        /// <summary>
        /// Smoothstep rise from start to peak, then fall to zero at release. InverseLerp clamps, so
        /// it is 0 outside the range.
        /// </summary>
        static float Beat(float time, float start, float peak, float release)
        {
            float x = time <= peak ? Mathf.InverseLerp(start, peak, time) : 1f - Mathf.InverseLerp(peak, release, time);
            return x * x * (3f - 2f * x);
        }

        static bool IsCombo(int state) { return state == Jab || state == Cross || state == Finish; }

        bool ReadComboLayer(int layer, out AnimatorStateInfo state, out float weight)
        {
            state = default; weight = 0f;
            if (layer < 0) return false;
            state = combatAnimator.GetCurrentAnimatorStateInfo(layer);
            weight = combatAnimator.GetLayerWeight(layer);
            // Follow a cross-fade into or out of a combo state so the effects fade
            // with the transition instead of popping.
            if (combatAnimator.IsInTransition(layer))
            {
                var next = combatAnimator.GetNextAnimatorStateInfo(layer);
                float tt = Mathf.Clamp01(combatAnimator.GetAnimatorTransitionInfo(layer).normalizedTime);
                // Entering a combo state weights by transition progress, leaving one by what
                // remains, so effects cross-fade with the clip.
                if (IsCombo(next.shortNameHash)) { state = next; weight *= tt; }
                else weight *= 1f - tt;
            }
            return IsCombo(state.shortNameHash) && weight > 0f;
        }

        void ComboMotion()
        {
            if (!combatAnimator || combatLayer < 0) return;
            // The gesture layer drives the same effects when the combat layer has no combo state.
            if (!ReadComboLayer(combatLayer, out var cstate, out float cweight)
                && !ReadComboLayer(gestureLayer, out cstate, out cweight)) return;
            int shash = cstate.shortNameHash;
            float t = Mathf.Clamp01(cstate.normalizedTime);
            // Fades effects in over the first 9% of the clip and out over the last 20%. At t =
            // 0.045 the fade-in is 0.5.
            float clipFade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.09f)) * Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((1f - t) / 0.2f));
            float fx = cweight * clipFade;
            // Reused as the IK weight, so arms and leg get at most 18% of the full reach.
            cweight = fx * ComboIkWeight;

            Vector3 flat = body.characterDirection ? body.characterDirection.forward : transform.forward;
            flat = Vector3.ProjectOnPlane(flat, Vector3.up).normalized;
            // A facing straight up or down leaves no horizontal forward, so the frame is skipped.
            if (flat.sqrMagnitude < 0.5f) return;
            Vector3 side = Vector3.Cross(Vector3.up, flat);

            // --- spine follow-through (additive, small) ---
            if (waist)
            {
                float lean = (shash == Finish ? Beat(t, 0.05f, 0.3f, 0.75f) * ComboFinishLean : Beat(t, 0.02f, 0.22f, 0.6f) * ComboLean);
                waist.rotation = Quaternion.AngleAxis(lean * fx, side) * waist.rotation;
                // Scaled by lean over the finish lean, so the forward shift peaks at 0.05 on the
                // finish and 0.025 on the jab and cross.
                waist.position += flat * (0.05f * lean / ComboFinishLean) * fx;
            }
            // spread a share of the aim pitch over the spine
            if (Mathf.Abs(comboAimPitch) > 1f)
            {
                // Each of the three spine bones takes 22% of the clamped pitch. A 60 degree aim at
                // full effect gives 13.2 degrees per bone.
                var aimBend = Quaternion.AngleAxis(-Mathf.Clamp(comboAimPitch, -60f, 60f) * fx * 0.22f, side);
                if (spine1) spine1.rotation = aimBend * spine1.rotation;
                if (spine) spine.rotation = aimBend * spine.rotation;
                if (spine3) spine3.rotation = aimBend * spine3.rotation;
            }

            // --- arms reach along the facing (mirrored shove / cross drive) ---
            float left = Beat(t, 0f, ComboIkWeight, 0.34f);
            float right = Beat(t, 0.23f, 0.43f, 0.7f);
            float jL = shash == Jab ? left : right;
            // The jab swaps which arm uses the earlier beat, so the lead arm alternates between
            // jab and cross.
            float jR = shash == Jab ? right : left;
            float drive = shash == Finish ? Beat(t, 0.08f, 0.31f, 0.72f) : 0f;
            // The finish zeroes both arm beats, so the arms hold the guard pose while the leg
            // drives.
            if (shash == Finish) { jL = 0f; jR = 0f; }
            if (spine) spine.rotation = Quaternion.AngleAxis((jL - jR) * 20f * cweight - drive * kickLaunchPitch * cweight, Vector3.up) * spine.rotation;
            Vector3 guard = flat * 0.31f + Vector3.up * 0.16f;
            // The offset is multiplied by chain length inside Reach, so 0.96 along the facing is
            // nearly full extension.
            leftArm.Reach(Vector3.Lerp(guard + side * 0.1f, flat * 0.96f + side * 0.12f, jL), -side - Vector3.up, cweight);
            rightArm.Reach(Vector3.Lerp(guard - side * 0.1f, flat * 0.96f - side * 0.12f, jR), side - Vector3.up, cweight);

            // --- finish: rear-foot plant then drag ---
            if (shash == Finish)
            {
                Vector3 plant = (flat * 0.24f - Vector3.up * 0.32f) + side * 0.22f;
                Vector3 drag = flat * 0.88f + side * 0.25f + Vector3.up * 0.3f;
                rightLeg.Reach(Vector3.Lerp(plant, drag, drive), flat + side + Vector3.up, cweight);
            }
        }

        void LateUpdate()
        {
            if (!body) return;
            // While the animator is off, position and velocity are reset so the first enabled
            // frame does not read a teleport as a speed spike.
            if (combatAnimator && !combatAnimator.enabled) { lastPosition = transform.position; velocity = Vector3.zero; return; }
            // The floor avoids dividing by zero on frames with no elapsed time.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            var p = transform.position;
            var dv = (p - lastPosition) / dt;
            lastPosition = p;
            // Low-pass on velocity at about 10 per second. The clamp keeps the factor at 1 or
            // below on long frames.
            velocity = Vector3.Lerp(velocity, dv, Mathf.Clamp01(dt * 10f));
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            float speed = flat.magnitude;
            // Late-bind the flight component if it wasn't found in Awake.
            if (!flight) flight = GetComponentInParent<GohanFlightController>();
            if (!flight && body) flight = body.GetComponent<GohanFlightController>();
            // With neither a flight controller nor a motor, the character counts as grounded.
            bool grounded = flight ? flight.netGrounded : (!motor || motor.isGrounded);
            bool guardingFlat = GohanBuffs.guardBuff && body.HasBuff(GohanBuffs.guardBuff);
            if (!flight) flight = GetComponentInParent<GohanFlightController>();
            bool flying = flight && flight.isFlying;
            // Guard runs first so the steady chest samples the animator's pose before any other
            // effect is stacked on it.
            GuardMotion(guardingFlat, grounded, flat, speed, dt);
            secondary?.TickBody(dt, flipping, flying);
            // Flip owns the pose while flipping
            if (!guardingFlat && !flipping) ComboMotion();
            // Kick and beam are cancelled by a flip; Flip is the last writer so it wins.
            if (!flipping) KickDrive(); else kicking = false;
            if (!flipping) BeamDrive(); else beaming = false;
            Flip();
            secondary?.TickLate(dt, flipping);
            // Runs last because the contact scanner reads toe heights after every pose edit this
            // frame.
            Footsteps(grounded, speed, dt);
        }

        static float Smooth(float a, float b, float x)
        {
            float t = Mathf.Clamp01((x - a) / (b - a));
            return t * t * (3f - 2f * t);
        }

        void KickDrive()
        {
            if (!kicking || !waist) return;
            float elapsed = Time.time - kickStart;
            if (elapsed >= kickEnd) { kicking = false; return; }
            Vector3 flat = new Vector3(kickDir.x, 0f, kickDir.z);
            if (flat.sqrMagnitude < 0.001f) flat = transform.forward;
            flat.Normalize();
            Vector3 side = Vector3.Cross(Vector3.up, flat);
            // Coil rises over the windup and collapses within 0.06 s after it. Launch starts 0.02
            // s before the windup ends, so the two overlap with no dead frame.
            float coil = Smooth(0f, kickWindup, elapsed) * (1f - Smooth(kickWindup, kickWindup + 0.06f, elapsed));
            float launch = Smooth(kickWindup - 0.02f, kickWindup + 0.07f, elapsed);
            float extend = Smooth(kickWindup + 0.05f, kickLaunch, elapsed);
            float recover = 1f - Smooth(kickLaunch + 0.04f, kickEnd, elapsed);
            // At the coil peak the waist tips back 10 degrees. At full launch it pitches 32
            // degrees, easing to 6 degrees as the leg extends.
            float pitch = Mathf.Lerp(kickLaunchPitch, kickExtendPitch, extend) * launch * recover - kickCoilBack * coil;
            float curl = launch * recover;
            if (kickImpactTime >= 0f)
            {
                float snap = Time.time - kickImpactTime;
                // The snap ramps in over 0.04 s and decays between 0.05 and 0.22 s after the hit,
                // for up to 9 degrees.
                pitch += kickImpactSnap * Smooth(0f, 0.04f, snap) * (1f - Smooth(0.05f, 0.22f, snap));
            }
            // Halves the aim's elevation angle against the forward pitch. kickDir.y = 0.5 gives
            // asin 30 degrees, so -15 degrees at full launch. The clamp keeps Asin in its domain.
            float riseComp = -Mathf.Asin(Mathf.Clamp(kickDir.y, -1f, 1f)) * Mathf.Rad2Deg * 0.5f * launch * recover;
            var rot = Quaternion.AngleAxis(pitch + riseComp, side);
            var pos = waist.position;
            waist.position = pos + Vector3.down * (kickSink * coil);
            waist.rotation = rot * waist.rotation;
            var bend = Quaternion.AngleAxis(kickSpineCurl * curl, side);
            if (spine1) spine1.rotation = bend * spine1.rotation;
            if (spine) spine.rotation = bend * spine.rotation;
            if (spine3) spine3.rotation = bend * spine3.rotation;
            if (neck) neck.rotation = Quaternion.AngleAxis(kickNeckDuck * curl, side) * neck.rotation;
        }

        void BeamDrive()
        {
            if (!beaming || !waist) return;
            float now = Time.time;
            // Before firing there is no end time, so the brace holds until StopBeam or a flip.
            if (beamFireTime >= 0f && now >= beamEnd) { beaming = false; return; }
            Vector3 flat = new Vector3(beamDir.x, 0f, beamDir.z);
            if (flat.sqrMagnitude < 0.001f) flat = transform.forward;
            flat.Normalize();
            Vector3 side = Vector3.Cross(Vector3.up, flat);
            float charge = now - beamStart;
            float intensity = Smooth(0f, 0.3f, charge);
            float level = beamLevel;
            float release = 0f;
            float fade = 1f;
            if (beamFireTime >= 0f)
            {
                float since = now - beamFireTime;
                // Release ramps in over 35 ms and decays between 70 ms and 0.5 s after firing.
                release = Smooth(0f, 0.035f, since) * (1f - Smooth(0.07f, 0.5f, since));
                // Fade begins 0.15 s after firing and ends at beamEnd. The 0.2 floor keeps the
                // range from collapsing.
                fade = 1f - Smooth(0.15f, Mathf.Max(0.2f, beamEnd - beamFireTime), since);
                level = Mathf.Max(level, beamFireCharge);
            }
            intensity *= fade;
            // tight perlin tremor while the beam charges and holds
            float shake = 9f + kickSpineCurl * level;
            // Amplitude runs from 0.6 degrees uncharged to 2.4 degrees at full charge, plus up to
            // 2.5 degrees during the release.
            float tremorAmp = beamTremor * (0.25f + 0.75f * level) * intensity + 2.5f * release;
            float tremor = (Mathf.PerlinNoise(now * shake, 0.17f) - 0.5f) * 2f * tremorAmp;
            // A second Perlin sample on swapped coordinates keeps the side tremor uncorrelated
            // with the pitch tremor.
            float tremorSide = (Mathf.PerlinNoise(0.53f, now * shake) - 0.5f) * 2f * tremorAmp * 0.7f;
            // Release recoil scales with the fired charge; the hips sink while charging
            // and are pushed back on release.
            float recoil = (beamRecoil + beamRecoilCharged * beamFireCharge) * release;
            float centerPitch = beamBraceLean * intensity - recoil + tremor;
            var pos = waist.position;
            waist.position = pos + Vector3.down * (beamSink * intensity)
                - flat * (beamHipPush * release * (0.6f + 0.4f * beamFireCharge));
            waist.rotation = Quaternion.AngleAxis(centerPitch, side) * Quaternion.AngleAxis(tremorSide, flat) * waist.rotation;
            var brace = Quaternion.AngleAxis(-recoil * 0.6f + tremor * 0.5f, side);
            if (spine3) spine3.rotation = brace * spine3.rotation;
            if (neck) neck.rotation = Quaternion.AngleAxis(4f * intensity - recoil * 0.4f, side) * neck.rotation;
        }

        void Flip()
        {
            if (!flipping || !waist) return;
            float z = (Time.time - flipStart) / flipDuration;
            if (z >= 1f) { flipping = false; return; }
            // tuck the legs, pull the arms, round the spine, then a full forward
            // rotation about the fixed axis.
            float tuck = Smooth(0f, 0.22f, z) * (1f - Smooth(0.62f, 0.95f, z));
            Vector3 axis = flipAxis;
            if (thighL) thighL.rotation = Quaternion.AngleAxis(-85f * tuck, axis) * thighL.rotation;
            if (thighR) thighR.rotation = Quaternion.AngleAxis(-78f * tuck, axis) * thighR.rotation;
            if (kneeL) kneeL.rotation = Quaternion.AngleAxis(105f * tuck, axis) * kneeL.rotation;
            if (kneeR) kneeR.rotation = Quaternion.AngleAxis(100f * tuck, axis) * kneeR.rotation;
            if (spine) spine.rotation = Quaternion.AngleAxis(kneeBend * tuck, axis) * spine.rotation;
            if (leftArm.root) leftArm.root.rotation = Quaternion.AngleAxis(-45f * tuck, axis) * leftArm.root.rotation;
            if (rightArm.root) rightArm.root.rotation = Quaternion.AngleAxis(-45f * tuck, axis) * rightArm.root.rotation;

            // Smootherstep: zero speed at both ends of the spin, and exactly 0.5 at the midpoint.
            float smooth = z * z * z * (z * (z * 6f - 15f) + 10f);
            var spin = Quaternion.AngleAxis(-360f * smooth, axis);
            // The pivot slides from the core halfway toward the waist as the legs tuck, tightening
            // the rotation.
            var pivot = Vector3.Lerp(body.corePosition, waist.position, 0.5f * tuck);
            waist.position = pivot + spin * (waist.position - pivot);
            waist.rotation = spin * waist.rotation;
        }

        void GuardMotion(bool guarding, bool grounded, Vector3 flat, float speed, float dt)
        {
            // The chest is held while guarding with the upper-body flag or while airborne.
            SteadyChest(guarding && (guardUpperBody || !grounded), dt);
            if (!guarding) { walkBlend = 0f; return; }
            swayTime += dt;
            // Micro-sway only in the share the steady hold doesn't own
            float fight = 1f - steadyWeight;
            if (spine && fight > 0.001f)
            {
                var side = transform.right;
                spine.rotation = Quaternion.AngleAxis(Mathf.Sin(swayTime * 1.6f) * 0.8f * fight, side)
                               * Quaternion.AngleAxis(Mathf.Sin(swayTime * 0.9f) * 1.2f * fight, Vector3.up)
                               * spine.rotation;
            }
            // Walk swing needs ground contact, no upper-body flag, and more than 0.35 m/s. It
            // blends in or out over about 0.29 s.
            float target = (!guardUpperBody && grounded && speed > 0.35f) ? 1f : 0f;
            walkBlend = Mathf.MoveTowards(walkBlend, target, dt * 3.5f);
            if (walkBlend <= 0.001f || !thighL || !thighR || !kneeL || !kneeR) return;

            // One full cycle per 1.4 m travelled: 7 m/s gives five cycles per second.
            phase += speed / strideLength * Mathf.PI * 2f * dt;
            Vector3 dir = speed > 0.05f ? flat / speed : transform.forward;
            Vector3 axis = Vector3.Cross(Vector3.up, dir).normalized;
            Step(thighL, kneeL, phase, axis);
            // The right leg runs half a cycle behind the left.
            Step(thighR, kneeR, phase + Mathf.PI, axis);
            if (waist)
            {
                float s = Mathf.Sin(phase);
                // sin squared dips twice per cycle, once per footfall, by up to 2.5 cm.
                waist.position += Vector3.down * s * s * 0.025f * walkBlend;
                waist.rotation = Quaternion.AngleAxis(s * 3f * walkBlend, Vector3.up) * waist.rotation;
            }
        }

        // The held chest pose is stored as an offset from the body rotation, so it
        // follows the body when it turns; it is re-captured fresh each time the hold fades out.
        void SteadyChest(bool active, float dt)
        {
            var t = spine ? spine : spine1;
            if (!t) return;
            float wantWeight = active ? 1f : 0f;
            steadyWeight = Mathf.MoveTowards(steadyWeight, wantWeight, dt * 4f);
            // Stored relative to the body rotation so a turning character carries the held chest
            // with it.
            Quaternion animated = Quaternion.Inverse(transform.rotation) * t.rotation;
            // Re-captured whenever the weight has fully faded, so each new hold starts from the
            // current animated pose instead of an old one.
            if (!steadyReady || steadyWeight <= 0.001f)
                { steadyChest = animated; steadyReady = true; } // fresh offset each guard entry
            else
            {
                // Exponential follow at rate 3: at 60 fps the held pose moves about 4.9% toward
                // the animated one per frame.
                steadyChest = Quaternion.Slerp(steadyChest, animated, 1f - Mathf.Exp(-SteadyFollow * dt));
                // May be fractional weight while easing in/out of hold; blend toward held.
                t.rotation = Quaternion.Slerp(t.rotation, transform.rotation * steadyChest, steadyWeight);
            }
        }

        void Step(Transform thigh, Transform knee, float p, Vector3 axis)
        {
            float swing = Mathf.Sin(p) * thighSwing * walkBlend;
            thigh.rotation = Quaternion.AngleAxis(swing, axis) * thigh.rotation;
            // Knee flex is 0 at the start of a cycle and 1 at the half. Squaring it concentrates
            // the 24 degree bend around the middle of the swing.
            float flex = 0.5f - 0.5f * Mathf.Cos(p);
            float bend = flex * flex * kneeBend * walkBlend;
            knee.rotation = Quaternion.AngleAxis(bend, axis) * knee.rotation;
        }

        // ---------- footsteps (v2: contact scanner + blind fallback) ----------
        void Footsteps(bool grounded, float speed, float dt)
        {
            stepCooldown -= dt;
            if (!grounded)
                airborneFallSpeed = Mathf.Min(airborneFallSpeed, velocity.y);

            // Landing cue needs the lowest vertical speed seen while airborne to be below -6 m/s.
            // The tracker resets on every grounded frame, so each fall is measured on its own.
            if (grounded && !wasGrounded && airborneFallSpeed < -6f)
                Util.PlaySound("Play_char_land", body.gameObject);
            if (grounded) airborneFallSpeed = 0f;
            wasGrounded = grounded;

            // Standing still or below 1 m/s resets the fallback, so it waits another 1.5 s of
            // movement before ticking again.
            if (!grounded || speed <= 1f)
            {
                movingTime = 0f;
                cadenceTimer = 0f;
                return;
            }
            movingTime += dt;

            float ground = body.footPosition.y;
            // a step plays when a lifted toe comes back down near the ground
            if (toeL && toeR && (Plant(toeL, ground, ref liftedL) | Plant(toeR, ground, ref liftedR)))
                detectorWorks = true;

            if (!detectorWorks && movingTime > 1.5f)
            {
                cadenceTimer -= dt;
                if (cadenceTimer <= 0f)
                {
                    // Interval is 2.2 / speed, clamped: 5 m/s gives 0.44 s, 10 m/s hits the 0.22 s
                    // floor, and 2 m/s hits the 0.5 s ceiling.
                    cadenceTimer = Mathf.Clamp(2.2f / speed, 0.22f, 0.5f);
                    PlayStep();
                }
            }
        }

        bool Plant(Transform toe, float ground, ref bool lifted)
        {
            float rise = toe.position.y - ground;
            // Hysteresis: lifted above 0.2 and planted below 0.09, and anything in between keeps
            // the previous state, so small toe jitter cannot retrigger.
            if (rise > liftHeight) lifted = true;
            // The shared 0.14 s cooldown stops both feet from firing on the same footfall.
            if (lifted && rise < plantHeight && stepCooldown <= 0f)
            {
                lifted = false;
                PlayStep();
                return true;
            }
            return false;
        }

        void PlayStep()
        {
            stepCooldown = 0.14f;
            Util.PlaySound("Play_player_footstep", body.gameObject);
        }

        // Analytic two-bone reach: the tip is pulled toward root + offset * chain length,
        // with the middle joint bent toward the given direction.
        struct Limb
        {
            public Transform root;
            public Transform joint;
            public Transform tip;

            public void Reach(Vector3 offset, Vector3 bend, float weight)
            {
                if (!root || !joint || !tip || weight <= 0f) return;
                Vector3 origin = root.position;
                float upperLength = Vector3.Distance(origin, joint.position);
                float lowerLength = Vector3.Distance(joint.position, tip.position);
                if (Mathf.Min(upperLength, lowerLength) < 0.0001f) return;

                // The weight first blends the goal from the current tip, then scales both turns,
                // so a weight of 0 leaves the animated pose untouched.
                Vector3 goal = Vector3.Lerp(tip.position, origin + offset * (upperLength + lowerLength), weight);
                Vector3 toGoal = (goal - origin).normalized;
                Vector3 bendDir = Vector3.ProjectOnPlane(bend, toGoal).normalized;
                // Skips the frame when the goal sits on the root or the bend hint is parallel to
                // the reach, since either leaves no plane to bend in.
                if (toGoal.sqrMagnitude < 0.5f || bendDir.sqrMagnitude < 0.5f) return;

                // Clamping keeps the triangle solvable: the reach never drops below the
                // bone-length difference and stays 0.2% short of full length, so the chain never
                // locks straight and the square root below stays real.
                float reach = Mathf.Clamp(Vector3.Distance(origin, goal),
                    Mathf.Abs(upperLength - lowerLength) + 1e-05f, (upperLength + lowerLength) * 0.998f);
                // Law of cosines gives the distance from root to the elbow's foot on the
                // root-to-goal line. For bones of 0.3 and 0.3 at reach 0.4, along = 0.2 and height
                // = sqrt(0.09 - 0.04), about 0.224.
                float along = (upperLength * upperLength - lowerLength * lowerLength + reach * reach) / (2f * reach);
                float height = Mathf.Sqrt(Mathf.Max(0f, upperLength * upperLength - along * along));
                Vector3 elbowOffset = toGoal * along + bendDir * height;

                var rootTurn = Quaternion.FromToRotation(joint.position - origin, elbowOffset);
                root.rotation = Quaternion.Slerp(Quaternion.identity, rootTurn, weight) * root.rotation;

                Vector3 target = origin + toGoal * reach;
                // Measured after the root turn has moved the joint and tip, so the lower bone aims
                // at the target from the joint's new position.
                var jointTurn = Quaternion.FromToRotation(tip.position - joint.position, target - joint.position);
                joint.rotation = Quaternion.Slerp(Quaternion.identity, jointTurn, weight) * joint.rotation;
            }
        }
    }
}
