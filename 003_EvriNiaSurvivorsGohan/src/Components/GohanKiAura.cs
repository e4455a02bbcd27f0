/*
 * Builds the body's ki visuals once in Start and drives them every frame in Update. Start finds
 * the model, puts a short limb trail on the first wrist and toe bone found for each side, adds two
 * flight trails on a spine bone and a point light above the body. Update reads the Awaken and Rage
 * buffs and the flight controller's isFlying flag. The limb trails emit only while awakened and
 * stay longer while flying, the light eases toward a brightness set by those buffs, and bolt
 * bursts spawn around the core at random short intervals while awakened.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    /// <summary>
    /// Ki visuals on the body: limb trails and crackling bolt bursts while he
    /// has the Awaken buff, and a glow light that brightens with his Rage stacks.
    /// </summary>
    public class GohanKiAura : MonoBehaviour
    {
        private CharacterBody body;
        private Animator animator;
        private Transform model;

        /// <summary>Wide flight trail on the core bone.</summary>
        private TrailRenderer flightGlow;

        /// <summary>Thin white flight trail on the core bone.</summary>
        private TrailRenderer flightCore;

        /// <summary>Spine bone the flight trails are attached to.</summary>
        private Transform coreBone;
        /// <summary>
        /// Last frame's position; UpdateFlight divides the change by the frame time to get an
        /// instantaneous velocity, which it eases into smoothedVelocity.
        /// </summary>
        private Vector3   lastPosition;
        private Vector3   smoothedVelocity;

        private float crackleTimer;
        private Light glow;
        /// <summary>
        /// Counts down only while awakened; each time it reaches zero a burst spawns and it is
        /// re-rolled to 0.12–0.25 s, giving roughly four to eight bursts a second.
        /// </summary>
        private float pulseTimer;
        private int[] overrideLayers;
        /// <summary>
        /// Looked up again each frame while null, so a flight controller added after Start is still
        /// found.
        /// </summary>
        private GohanFlightController flight;
        /// <summary>
        /// Starts empty so the loops in Update run safely when Start returns before any trail is
        /// made.
        /// </summary>
        private TrailRenderer[] trails = new TrailRenderer[0];

        private void Start()
        {
            // Without a CharacterBody, Update returns at once every frame and none of the visuals
            // are driven.
            this.body = this.GetComponent<CharacterBody>();

            var skills = this.GetComponent<SkillLocator>();
            // rageBuff is a static field, so the icon and colour are written to the shared buff
            // definition, and only when the passive icon and the buff both exist.
            if (skills && skills.passiveSkill.icon && GohanBuffs.rageBuff)
            {
                GohanBuffs.rageBuff.iconSprite = skills.passiveSkill.icon;
                GohanBuffs.rageBuff.buffColor  = Color.white;
            }

            var modelLocator = this.GetComponent<ModelLocator>();
            this.model = modelLocator ? modelLocator.modelTransform : null;
            // With no model, no trails or light are made; Update still runs with the empty trail
            // array and a null light, so only the awakened bolt bursts appear.
            if (!this.model)
                return;

            this.animator = this.model.GetComponent<Animator>();
            if (this.animator)
            {
                // GetLayerIndex gives -1 for a layer the controller lacks; Update skips negative
                // indices.
                this.overrideLayers = new[]
                {
                    this.animator.GetLayerIndex("Gesture, Override"),
                    this.animator.GetLayerIndex("FullBody, Override"),
                };
            }

            // Trails sit on the wrist and toe bones, one per part and side.
            // The bones are matched by role instead of by exact name.
            var trailBones = new List<TrailRenderer>();
            var seen       = new HashSet<string>();
            var names      = new List<string>();
            foreach (var bone in this.model.GetComponentsInChildren<Transform>(true))
            {
                // Upper-casing makes the match case-insensitive, so "Wrist_L" reads as "WRIST_L"
                // and maps to HAND on side L.
                string upper = bone.name.ToUpperInvariant();
                string part = upper.Contains("WRIST") ? "HAND"
                            : upper.Contains("TOE")   ? "FOOT"
                            : null;
                var side = part != null ? Side(upper) : null;
                // The key is part plus side, so a second "TOE2_L" after "TOE1_L" yields FOOTL
                // again, fails the Add and is skipped, leaving at most four trails.
                if (part == null || side == null || !seen.Add(part + side))
                    continue;
                trailBones.Add(AddTrail(bone, part == "HAND" ? 0.3f : 0.25f));
                names.Add(bone.name);
            }
            this.trails = trailBones.ToArray();
            Log.Debug($"Gohan ki trails on: {string.Join(", ", names)}");

            // The flight trails sit on the spine: SPINE1 when present, otherwise WAIST.
            foreach (var bone in this.model.GetComponentsInChildren<Transform>(true))
            {
                // WAIST is kept only until SPINE1 turns up, which ends the search, so SPINE1 wins
                // in either order; with neither bone the body's own transform is the anchor.
                if (bone.name == "WAIST" || bone.name == "SPINE1")
                {
                    this.coreBone = bone;
                    if (bone.name == "SPINE1")
                        break;
                }
            }
            var anchor = this.coreBone ? this.coreBone : this.transform;

            this.flightGlow = AddFlightTrail(anchor, "GohanFlightGlow", width: 1.1f, time: 0.42f,
                colors: new[] { new GradientColorKey(GohanVFX.bright, 0f), new GradientColorKey(GohanVFX.mid, 0.25f), new GradientColorKey(GohanVFX.deep, 1f) },
                alphas: new[] { new GradientAlphaKey(0.55f, 0f), new GradientAlphaKey(0.3f, 0.4f), new GradientAlphaKey(0f, 1f) });
            this.flightCore = AddFlightTrail(anchor, "GohanFlightCore", width: 0.22f, time: 0.28f,
                colors: new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(GohanVFX.bright, 0.5f), new GradientColorKey(GohanVFX.mid, 1f) },
                alphas: new[] { new GradientAlphaKey(0.95f, 0f), new GradientAlphaKey(0f, 1f) });
            // Seeded here so the first velocity sample is not measured from the world origin.
            this.lastPosition = this.transform.position;

            var lightObject = new GameObject("GohanAuraLight");
            lightObject.transform.SetParent(this.transform, false);
            lightObject.transform.localPosition = Vector3.up * 1f;
            this.glow           = lightObject.AddComponent<Light>();
            this.glow.type      = LightType.Point;
            this.glow.color     = GohanVFX.mid;
            this.glow.range     = 7f;
            // Starts dark so Update's MoveTowards fades the light in.
            this.glow.intensity = 0f;
        }

        /// <summary>Which side a bone name belongs to — null when none.</summary>
        private static string Side(string name)
        {
            // The caller passes an upper-cased name, so only upper-case suffixes are tested; right
            // is checked first, so a name matching both sides counts as R.
            if (name.EndsWith("_R") || name.EndsWith(".R") || name.Contains("_R_") || name.EndsWith("RIGHT")) return "R";
            if (name.EndsWith("_L") || name.EndsWith(".L") || name.Contains("_L_") || name.EndsWith("LEFT"))  return "L";
            return null;
        }

        private TrailRenderer AddTrail(Transform bone, float width)
        {
            var holder = new GameObject("GohanKiTrail");
            holder.transform.SetParent(bone, false);
            var trail = holder.AddComponent<TrailRenderer>();
            // 0.16 s is the resting length; UpdateFlight raises it to 0.32 s while flying.
            // Emission stays off until Update sees the Awaken buff.
            trail.time              = 0.16f;
            trail.minVertexDistance = 0.05f;
            trail.widthMultiplier   = width;
            trail.widthCurve        = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            trail.numCapVertices    = 2;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows    = false;

            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(GohanVFX.bright, 0f), new GradientColorKey(GohanVFX.mid, 0.4f), new GradientColorKey(GohanVFX.deep, 1f) },
                new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0f, 1f) });
            trail.colorGradient = gradient;

            // The shared line material is used only once it has loaded.
            if (GohanKiDraw.lineMaterial)
                trail.sharedMaterial = GohanKiDraw.lineMaterial;
            trail.emitting = false;
            return trail;
        }

        private TrailRenderer AddFlightTrail(Transform parent, string name,
            float width, float time, GradientColorKey[] colors, GradientAlphaKey[] alphas)
        {
            var holder = new GameObject(name);
            holder.transform.SetParent(parent, false);
            var trail = holder.AddComponent<TrailRenderer>();
            trail.time              = time;
            trail.minVertexDistance = 0.08f;
            trail.widthMultiplier   = width;
            // Full width at the head, 75% at 35% of the trail, tapering to nothing at the tail.
            var curve = new AnimationCurve(
                new Keyframe(0f, 1f), new Keyframe(0.35f, 0.75f), new Keyframe(1f, 0f));
            trail.widthCurve        = curve;
            trail.numCapVertices    = 4;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows    = false;

            var gradient = new Gradient();
            gradient.SetKeys(colors, alphas);
            trail.colorGradient = gradient;

            if (GohanKiDraw.lineMaterial)
                trail.sharedMaterial = GohanKiDraw.lineMaterial;
            trail.emitting = false;
            return trail;
        }

        /// <summary>
        /// Tracks the smoothed velocity, keeps the flight trails off, and
        /// lengthens the limb trails while flying.
        /// </summary>
        private void UpdateFlight(bool flying)
        {
            // Floored so a zero frame time, as when paused, cannot divide by zero; the lerp factor
            // dt × 12 is about 0.2 at 60 fps.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            var instVelocity = (this.transform.position - this.lastPosition) / dt;
            this.lastPosition = this.transform.position;
            this.smoothedVelocity = Vector3.Lerp(this.smoothedVelocity, instVelocity, Mathf.Clamp01(dt * 12f));

            var fc = this.flightGlow;
            var cc = this.flightCore;

            if (fc)
                fc.emitting        = false;
            if (cc)
                cc.emitting        = false;

            foreach (var bone in this.trails)
            {
                // Only the trail length changes with flight; emission is set separately in Update
                // from the Awaken buff.
                if (bone)
                    bone.time = flying ? 0.32f : 0.16f;
            }

            this.crackleTimer = 0f;
        }

        private void Update()
        {
            if (!this.body)
                return;

            var body = this.body;
            // Reads as false when the buff definition has not loaded.
            bool awakened = GohanBuffs.awakenBuff && body.HasBuff(GohanBuffs.awakenBuff);
            if (!this.flight)
                this.flight = this.GetComponent<GohanFlightController>();
            bool flying = this.flight && this.flight.isFlying;
            int rage = GohanBuffs.rageBuff ? body.GetBuffCount(GohanBuffs.rageBuff) : 0;

            if (this.animator && this.overrideLayers != null)
            {
                foreach (int layer in this.overrideLayers)
                    if (layer >= 0)
                        _ = this.animator.GetLayerWeight(layer);
            }

            foreach (var bone in this.trails)
            {
                if (bone)
                    bone.emitting = awakened;
            }
            this.UpdateFlight(flying);

            if (this.glow)
            {
                // Awakened aims at 4 with a ±0.8 sine flicker; otherwise rage lights only from
                // four stacks, e.g. 5 stacks gives 1.0 and 3 stacks gives 0.
                float target = awakened ? 4f : (rage >= 4 ? rage * 0.2f : 0f);
                if (awakened)
                    target += Mathf.Sin(Time.time * 9f) * 0.8f;

                // Moves 10 intensity units per second, so falling from 4 to 0 takes 0.4 s, while
                // the range switches at once.
                this.glow.intensity = Mathf.MoveTowards(this.glow.intensity, target, Time.deltaTime * 10f);
                this.glow.range = awakened ? 9f : 6f;
            }

            if (awakened)
            {
                this.pulseTimer -= Time.deltaTime;
                if (this.pulseTimer <= 0f)
                {
                    this.pulseTimer = Random.Range(0.12f, 0.25f);
                    // The burst sits on a 0.5 m shell around the core position with no facing.
                    GohanSZBoltBurst.Create(body.corePosition + Random.onUnitSphere * 0.5f, Vector3.zero, 0.9f, 3);
                }
            }
            else
            {
                // Reset to zero so the first burst fires on the first awakened frame.
                this.pulseTimer = 0f;
            }
        }
    }
}
