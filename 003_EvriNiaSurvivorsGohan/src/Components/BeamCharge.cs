/*
 * Drives a charge effect made of five camera-facing quads that are created as children in Awake
 * and restyled every LateUpdate. Each frame the object moves to the hand. It works out one scale
 * from its age, the gather level, a sine-plus-noise quiver and a release factor, then passes a
 * size, color, alpha and roll for each quad to Draw. Callers feed SetLevel while charging and call
 * Release once. After that, a 0.25 s burst or shrink plays and the object destroys itself at 0.3
 * s.
 */
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // The charging gather at the cupped hand. Pure layered geometry: a glow orb
    // that swells with gather and quivers, a hot core, a forward streak, and two
    // stars spinning opposite ways. On release it either bursts outward (fired)
    // or shrinks away (not fired), fading out in both cases.
    public class BeamCharge : MonoBehaviour
    {
        public Transform hand;
        public Color glowColor = GohanBeamFX.Electric;
        public Color coreColor = GohanBeamFX.White;
        public Color hotColor = GohanBeamFX.Hot;
        public float size = 1f;

        /// <summary>
        /// Only written through SetLevel, which clamps it.
        /// </summary>
        private float level;      // 0..1 gather fullness
        /// <summary>
        /// A value of -1 means not yet released; otherwise it holds the age at which Release was
        /// called.
        /// </summary>
        private float releaseAge = -1f;
        private bool fired;
        private float age;

        private MeshRenderer starR, star2R, streakR, orbR, coreR;
        private MaterialPropertyBlock block;

        public void SetLevel(float gather) => level = Mathf.Clamp01(gather);

        public void Release(bool didFire)
        {
            // Later calls are ignored, so the first call's fired flag and timestamp stand and
            // Destroy is scheduled only once.
            if (releaseAge >= 0f) return;
            fired = didFire;
            releaseAge = age;
            // The 0.3 s delay outlasts the 0.25 s release ramp, so alpha reaches 0 before the
            // object is removed.
            Destroy(gameObject, 0.3f);
        }

        void Awake()
        {
            // A single block serves as scratch space for all five renderers; Draw reloads each
            // renderer's own block into it before changing it.
            block = new MaterialPropertyBlock();
            orbR = Part("Orb", GohanBeamFX.orb);
            coreR = Part("Core", GohanBeamFX.orb);
            streakR = Part("Streak", GohanBeamFX.streak);
            starR = Part("Star", GohanBeamFX.star);
            star2R = Part("Star2", GohanBeamFX.star);
        }

        /// <summary>
        /// The child keeps an identity local transform because SetParent uses worldPositionStays
        /// false; it shares one quad mesh, with shadows and probes off.
        /// </summary>
        MeshRenderer Part(string name, Material material)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = GohanBeamFX.quad;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = material;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            return mr;
        }

        // Drawn in LateUpdate (after the skeleton is posed) so the charge
        // follows the current frame's hand bone, not last frame's.
        void LateUpdate()
        {
            age += Time.deltaTime;
            // With no hand assigned, the charge stays where it was last placed.
            if (hand) transform.position = hand.position;

            Camera cam = GohanKickFX.ViewCamera();
            // The quad looks along the camera's forward axis, so it lies flat in the view plane;
            // with no camera it uses world identity.
            Quaternion face = cam ? Quaternion.LookRotation((cam.transform.forward), cam.transform.up)
                                  : Quaternion.identity;

            // Ramps in over the first 0.25 s, e.g. at age 0.1 grow is 0.4.
            float grow = Mathf.Clamp01(age / 0.25f);
            // The sine runs at 24 rad/s with amplitude 0.06 at level 0, rising to 54 rad/s and
            // 0.16 at level 1; the Perlin term adds up to ±0.125.
            float quiver = 1f + Mathf.Sin(age * (24f + 30f * level)) * (0.06f + 0.10f * level)
                         + (Mathf.PerlinNoise(age * 18f, 0.3f) - 0.5f) * 0.25f;

            float releaseShrink = 1f, releaseFade = 1f;
            if (releaseAge >= 0f)
            {
                // Over 0.25 s after release, a fired charge swells to 2.6x and an unfired one
                // shrinks to 0.6x, while alpha goes to 0.
                float r = Mathf.Clamp01((age - releaseAge) / 0.25f);
                releaseShrink = fired ? (1f + 1.6f * r) : (1f - 0.4f * r);
                releaseFade = 1f - r;
            }

            // Example: full level, fully grown, quiver 1, no release, size 1 gives s = 1.25, so
            // the orb is 0.75 and the core about 0.34.
            float s = grow * (0.5f + 0.75f * level) * quiver * releaseShrink * size;

            Draw(orbR, face, Vector3.one * 0.60f * s, glowColor, 0.35f * releaseFade, 0f);
            Draw(coreR, face, Vector3.one * 0.27f * s, coreColor, releaseFade, 0f);
            // The streak is 1.6 by 0.55 of s with z left at 1, and it rocks ±8 degrees.
            Draw(streakR, face, new Vector3(1.6f * s, 0.55f * s, 1f), hotColor,
                        (0.4f + 0.35f * level) * releaseFade, Mathf.Sin(age * 3f) * 8f);
            // two stars spinning opposite ways
            Draw(starR, face, Vector3.one * 0.85f * s, coreColor,
                        (0.6f + 0.3f * level) * releaseFade, age * 40f);
            // Starts at 22 degrees and turns at -65 degrees per second, against the first star's
            // +40.
            Draw(star2R, face, Vector3.one * 0.55f * s, hotColor,
                        (0.35f + 0.35f * level) * releaseFade, 22f - age * 65f);
        }

        void Draw(MeshRenderer r, Quaternion face, Vector3 scale, Color color,
                        float alpha, float roll)
        {
            // A destroyed child renderer is skipped.
            if (!r) return;
            // Roll is applied after facing, so it spins the quad within the view plane.
            r.transform.rotation = face * Quaternion.Euler(0f, 0f, roll);
            r.transform.localScale = scale;
            color.a = Mathf.Clamp01(alpha);
            r.GetPropertyBlock(block);
            // The same color is written under both property names.
            block.SetColor(GohanSZAura.TintId, color);
            block.SetColor("_Color", color);
            r.SetPropertyBlock(block);
        }
    }
}
