/*
 * Animates a single, self-destroying effect piece created by Spawn, hidden until its delay has
 * passed. Callers can chain Beam and Sustain, call Scroll or Follow, and set the public fields
 * before Start runs. Start draws once and fixes the destroy time. Each LateUpdate then advances
 * age, and Draw maps progress t = (age - delay) / life to a flipbook frame, position, scale,
 * rotation and alpha, hiding the renderer outside [0, 1). Scale follows one of two paths: a
 * uniform eased grow with fade in and out, or beam mode, where width and length ramp separately
 * and then either dissolve on a timer or hold and fade.
 */
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // One piece of the beam effects: a flipbook of baked meshes, animated by age.
    // Free-standing pieces grow and fade; sustained beam pieces hold solid and
    // dissolve all at once at the end.
    internal class BeamPiece : MonoBehaviour
    {
        /// <summary>
        /// Frames are picked by progress; the array needs at least one mesh, since Spawn reads
        /// book[0].
        /// </summary>
        Mesh[] book;
        MeshFilter filter;
        MeshRenderer meshRenderer;
        MaterialPropertyBlock block;
        float age, life;
        Vector3 startScale, endScale;
        Color color;
        float alpha;
        Transform follow;
        Vector3 followOffset;

        public bool billboard;
        public float roll;
        public float spinZ;
        public float delay;
        public Vector3 velocity;

        // Beam mode: two-axis emission. Width blooms to its cap over widthIn;
        // length grows out independently over lengthIn.
        bool beamMode;
        float widthIn, lengthIn;
        float width, length;

        /// <summary>
        /// The uniform overload wraps each scalar scale in Vector3.one.
        /// </summary>
        public static BeamPiece Spawn(Mesh[] book, Material material, Vector3 position,
                        Quaternion rotation, float life, float startScale, float endScale,
                        Color color, float alpha)
            => Spawn(book, material, position, rotation, life,
                        Vector3.one * startScale, Vector3.one * endScale, color, alpha);

        public static BeamPiece Spawn(Mesh[] book, Material material, Vector3 position,
                        Quaternion rotation, float life, Vector3 startScale, Vector3 endScale,
                        Color color, float alpha)
        {
            var go = new GameObject("GohanBeamFX");
            go.transform.SetPositionAndRotation(position, rotation);
            var piece = go.AddComponent<BeamPiece>();
            piece.book = book;
            piece.filter = go.AddComponent<MeshFilter>();
            piece.meshRenderer = go.AddComponent<MeshRenderer>();
            piece.meshRenderer.sharedMaterial = material;
            piece.meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            piece.meshRenderer.receiveShadows = false;
            piece.meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            piece.meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            piece.block = new MaterialPropertyBlock();
            // The 0.05 floor keeps the division in Draw's t away from zero.
            piece.life = Mathf.Max(0.05f, life);
            piece.startScale = startScale;
            piece.endScale = endScale;
            piece.color = color;
            piece.alpha = alpha;
            piece.filter.sharedMesh = book[0];
            // Hidden until Draw sees t at or above 0.
            piece.meshRenderer.enabled = false; // shows at its delay
            return piece;
        }

        // Mark this piece as a beam segment: scale = (width, width, length)
        // with width blooming in `widthIn` and length growing out over `lengthIn`.
        public BeamPiece Beam(float widthIn, float lengthIn)
        {
            beamMode = true;
            // The 0.01 floors keep Smooth's (b - a) from being zero.
            this.widthIn = Mathf.Max(0.01f, widthIn);
            this.lengthIn = Mathf.Max(0.01f, lengthIn);
            // In beam mode, startScale.x becomes the width cap and endScale.x the full length; the
            // other components are unused.
            width = startScale.x;
            length = endScale.x;
            return this;
        }

        bool sustained;
        float sustainHold, sustainFade;

        // Hold the whole beam at peak, then fade it out all at once:
        //  hold segments  |====================|  fade
        public BeamPiece Sustain(float hold, float fade)
        {
            sustained = true;
            sustainHold = Mathf.Max(0f, hold);
            // Draw still hides the piece once t reaches 1, so any part of hold + fade that runs
            // past life is not shown.
            sustainFade = Mathf.Max(0.05f, fade);
            return this;
        }

        // Tiled pieces scroll along their length; others stay steady.
        bool scrolling;
        float tileV, scrollSpeed;
        /// <summary>
        /// Tile sets the V repeat, and speed is the V offset gained per second, applied through
        /// _MainTex_ST in Draw.
        /// </summary>
        public void Scroll(float tile, float speed)
        {
            scrolling = true;
            tileV = tile;
            scrollSpeed = speed;
        }

        public void Follow(Transform target)
        {
            follow = target;
            // The offset is captured at call time, so the piece keeps its current spacing from the
            // target.
            if (target) followOffset = transform.position - target.position;
        }

        void Start()
        {
            Draw();
            // Destroy time is fixed here from delay and life, so changing either later does not
            // move it; the extra 0.05 s lets a frame with t ≥ 1 hide the mesh first.
            Destroy(gameObject, delay + life + 0.05f);
        }

        void LateUpdate()
        {
            age += Time.deltaTime;
            Draw();
        }

        /// <summary>
        /// Smoothstep between a and b, e.g. a=0, b=0.2, x=0.05 gives t=0.25 and a result of
        /// 0.15625.
        /// </summary>
        static float Smooth(float a, float b, float x)
        {
            float t = Mathf.Clamp01((x - a) / (b - a));
            return t * t * (3f - 2f * t);
        }

        void Draw()
        {
            // Seconds since the delay ran out; negative while waiting.
            float now = age - delay;
            float t = now / life;
            if (t < 0f || t >= 1f)
            {
                meshRenderer.enabled = false;
                return;
            }
            meshRenderer.enabled = true;

            // Floors t times the frame count and caps it at the last frame, e.g. 4 frames at t=0.6
            // gives frame 2.
            int frame = Mathf.Min(book.Length - 1, (int)(t * book.Length));
            filter.sharedMesh = book[frame];

            // Following takes precedence, so velocity is ignored while a target is set.
            if (follow)
            {
                transform.position = follow.position + followOffset;
            }
            else if (velocity != Vector3.zero)
            {
                transform.position += velocity * Time.deltaTime;
                // Damped each frame by 1 - 6dt, e.g. about 0.9 at 60 fps; it stops entirely once
                // dt reaches 1/6 s.
                velocity *= Mathf.Clamp01(1f - 6f * Time.deltaTime);
            }

            float fade;
            if (beamMode)
            {
                float width = this.width * Smooth(0f, widthIn, now);
                float dissolve, breathe, shimmer;
                if (sustained)
                {
                    // solid hold through pulses, then fade all at once at the end
                    float sustainEnd = sustainHold + sustainFade;
                    // Dissolve stays at 1 until hold and eases to 0 by hold + fade; breathe is a
                    // ±5% pulse at 18 rad/s that dies with it; shimmer starts a quarter of the way
                    // into the fade.
                    dissolve = 1f - Smooth(sustainHold, sustainEnd, now);
                    breathe = 1f + 0.05f * Mathf.Sin(now * 18f) * (1f - Smooth(sustainHold, sustainEnd, now));
                    shimmer = Smooth(sustainHold + sustainFade * 0.25f, sustainEnd, now);
                }
                else
                {
                    // This path works on t rather than seconds: width dissolves from 55% of life,
                    // and alpha shimmers out from 70%.
                    dissolve = 1f - Smooth(0.55f, 1f, t);
                    breathe = 1f + 0.25f * t;
                    shimmer = Smooth(0.7f, 1f, t);
                }
                width = width * dissolve * breathe;
                float length = this.length * Smooth(0f, lengthIn, now);
                // Z is floored at 0.001 so the scale is never zero at the start.
                transform.localScale = new Vector3(width, width, Mathf.Max(0.001f, length));
                // A 0.03 s fade-in, multiplied by whatever shimmer has not yet removed.
                fade = Mathf.Clamp01(now / 0.03f) * (1f - shimmer);
            }
            else
            {
                // Cubic ease-out, e.g. t=0.5 gives 0.875 of the way from start to end.
                float scaleT = 1f - (1f - t) * (1f - t) * (1f - t);
                transform.localScale = Vector3.LerpUnclamped(startScale, endScale, scaleT);
                // Fades in linearly over the first 8%, holds full to 45%, then falls linearly to 0
                // at t=1, e.g. t=0.725 gives 0.5.
                fade = t < 0.08f ? t / 0.08f : t > 0.45f ? Mathf.Clamp01((1f - t) / 0.55f) : 1f;
            }

            if (billboard)
            {
                // Billboarding rebuilds the rotation every frame and overrides spinZ; with no
                // camera the rotation is left as is.
                Camera cam = GohanKickFX.ViewCamera();
                if (cam)
                    transform.rotation = Quaternion.LookRotation((cam.transform.forward),
                                    cam.transform.up) * Quaternion.Euler(0f, 0f, roll);
            }
            else if (spinZ != 0f)
            {
                // Spins spinZ degrees per second, added onto the current rotation.
                transform.rotation *= Quaternion.Euler(0f, 0f, spinZ * Time.deltaTime);
            }

            Color c = color;
            c.a = alpha * fade;
            meshRenderer.GetPropertyBlock(block);
            block.SetColor(GohanSZAura.TintId, c);
            block.SetColor("_Color", c);
            // X and y of _MainTex_ST are tiling and z and w are offset, so only the V offset
            // moves, at scrollSpeed per second.
            if (scrolling) block.SetVector("_MainTex_ST", new Vector4(1f, tileV, 0f, now * scrollSpeed));
            meshRenderer.SetPropertyBlock(block);
        }
    }
}
