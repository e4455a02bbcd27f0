/*
 * Plays a ground-level shock ring around a point for 0.6 seconds. Build spawns two separate
 * GohanSZBoltBurst objects and, only if the bolt assets load, a ring of child bolt pieces. It then
 * adds two closed LineRenderer circles from GohanKiDraw and a point light. Each Update advances
 * age, and Draw expands both circles along a cubic ease-out while they thin and fade, sends each
 * ring bolt outward along its own angle and dims the light. Sizes scale by radius / 6, so radius
 * 12 doubles widths and bolt sizes.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace EvriNia.Survivors.Gohan.Components
{
    // Special Z's expanding ground ring: white/violet rings plus boss bolts racing outward.
    public class GohanSZShockwave : MonoBehaviour
    {
        private const float Duration = 0.6f;
        private const int RingBolts = 30;
        /// <summary>
        /// Segments per circle. Each line holds RingPoints + 1 positions, so the last repeats the
        /// first and closes the loop.
        /// </summary>
        private const int RingPoints = 56;

        private static readonly Color BoltColor = new Color(0.9f, 0.8f, 1f, 1f);
        private static readonly Color InnerRing = new Color(1f, 0.97f, 1f, 1f);
        private static readonly Color OuterRing = new Color(0.62f, 0.38f, 1f, 1f);

        private class Piece
        {
            public Transform transform;
            public MeshFilter filter;
            public MeshRenderer renderer;
            public int book;
            public float angle, height, size, phase, speed, delay;
            public Quaternion spin;
        }

        private Piece[] pieces;
        private LineRenderer inner, outer;
        private Light flash;
        private float radius;
        private float age;
        private MaterialPropertyBlock block;

        public static void Create(Vector3 position, float radius)
        {
            GameObject go = new GameObject("GohanSZShockwave");
            go.transform.position = position;
            // The radius is clamped to 3–16, so 20 becomes 16.
            go.AddComponent<GohanSZShockwave>().Build(Mathf.Clamp(radius, 3f, 16f));
        }

        private void Build(float radius)
        {
            this.radius = radius;
            block = new MaterialPropertyBlock();
            float scale = radius / 6f;
            // The bursts are separate objects with their own timers. Their Create clamps scale, so
            // radius 16 (scale about 2.67) asks for 5.9 and gets 4.
            GohanSZBoltBurst.Create(transform.position + Vector3.up * 0.4f, Vector3.zero, 2.2f * scale, 14);
            GohanSZBoltBurst.Create(transform.position + Vector3.up * 0.8f, Vector3.up, 1.8f * scale, 10);

            // Without loaded assets, pieces stays null and Draw handles only the rings and the
            // light.
            if (GohanSZAura.EnsureLoaded())
            {
                Mesh[][] books = GohanSZAura.BoltBooks;
                pieces = new Piece[RingBolts];
                // Each bolt gets a 12-degree slot (360 / 30) plus a random shift of up to 0.6 of a
                // slot, about 7.2 degrees. The Max floors keep heights and sizes from dropping
                // below their radius-6 ranges.
                for (int i = 0; i < RingBolts; i++)
                {
                    GameObject item = new GameObject("RingBolt");
                    item.transform.SetParent(transform, false);
                    Piece piece = new Piece
                    {
                        transform = item.transform,
                        filter = item.AddComponent<MeshFilter>(),
                        renderer = item.AddComponent<MeshRenderer>(),
                        book = Random.Range(0, books.Length),
                        angle = (i + Random.value * Duration) / RingBolts * 360f,
                        height = Random.Range(0.1f, 1.3f) * Mathf.Max(1f, scale),
                        size = Random.Range(0.9f, 1.7f) * Mathf.Max(0.8f, scale),
                        phase = Random.value,
                        speed = Random.Range(0.9f, 1.15f),
                        delay = Random.Range(0f, 0.06f),
                        spin = Random.rotationUniform
                    };
                    piece.renderer.sharedMaterial = GohanSZAura.BoltMaterial;
                    piece.renderer.shadowCastingMode = ShadowCastingMode.Off;
                    piece.renderer.receiveShadows = false;
                    piece.renderer.lightProbeUsage = LightProbeUsage.Off;
                    piece.renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
                    pieces[i] = piece;
                }
            }

            inner = GohanKiDraw.MakeLine(transform, "ShockInner", InnerRing, 0.5f * scale, RingPoints + 1);
            outer = GohanKiDraw.MakeLine(transform, "ShockOuter", OuterRing, 1.3f * scale, RingPoints + 1);
            flash = gameObject.AddComponent<Light>();
            flash.type = LightType.Point;
            flash.color = new Color(0.66f, 0.45f, 1f);
            flash.range = radius * 2f;
            flash.intensity = 14f;
            Draw();
            // The object is destroyed at 0.7 seconds.
            Destroy(gameObject, Duration + 0.1f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            Draw();
        }

        /// <summary>
        /// Cubic ease-out, fast at first and slow at the end: t = 0.5 gives 0.875.
        /// </summary>
        private static float EaseOut(float t)
        {
            return 1f - (1f - t) * (1f - t) * (1f - t);
        }

        private void DrawRing(LineRenderer line, Color color, float r, float y, float width, float alpha)
        {
            // Skips a ring whose LineRenderer is missing or destroyed.
            if (!line)
                return;
            Vector3 center = transform.position + Vector3.up * y;
            for (int i = 0; i <= RingPoints; i++)
            {
                float a = (float)i / RingPoints * Mathf.PI * 2f;
                line.SetPosition(i, center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r);
            }
            line.widthMultiplier = width;
            GohanKiDraw.SetAlpha(line, color, alpha);
        }

        private void Draw()
        {
            float t = Mathf.Clamp01(age / Duration);
            float inv = 1f - t;
            float scale = radius / 6f;
            // With radius 6 at t = 0.5, the ring sits at 0.4 + 5.6 * 0.875 = 5.3.
            float currentRadius = Mathf.Lerp(0.4f, radius, EaseOut(t));
            // The violet ring trails at 92% of the radius and slightly lower. Its width falls from
            // 1.4 to 0.4 times its base while its alpha drops from 0.85 to 0.
            DrawRing(outer, OuterRing, currentRadius * 0.92f, 0.25f, 1.3f * scale * (0.4f + inv), inv * 0.85f);
            DrawRing(inner, InnerRing, currentRadius, 0.3f, 0.5f * scale * (0.3f + inv), inv);

            if (pieces != null)
            {
                Mesh[][] books = GohanSZAura.BoltBooks;
                foreach (Piece piece in pieces)
                {
                    // Each bolt runs for a full Duration after its own delay. With delays of at
                    // most 0.06 it finishes by 0.66 seconds, before the 0.7-second destroy.
                    float p = Mathf.Clamp01((age - piece.delay) / Duration);
                    // The explicit age < delay test is needed because Clamp01 turns negative
                    // progress into 0, which would show the bolt early.
                    if (age < piece.delay || p >= 1f)
                    {
                        piece.renderer.enabled = false;
                        continue;
                    }
                    piece.renderer.enabled = true;
                    Mesh[] clip = books[piece.book];
                    // A random phase keeps the bolts out of step, and p * 3 cycles each clip three
                    // times.
                    float bp = (piece.phase + p * 3f) % 1f;
                    piece.filter.sharedMesh = clip[Mathf.Min(clip.Length - 1, (int)(bp * clip.Length))];
                    // A speed of 0.9–1.15 lets some bolts stop short of the ring radius and others
                    // overshoot it.
                    float bolt = Mathf.Lerp(0.4f, radius * piece.speed, EaseOut(p));
                    Vector3 dir = Quaternion.Euler(0f, piece.angle, 0f) * Vector3.forward;
                    // The height sinks to half while the bolt grows by half.
                    piece.transform.SetPositionAndRotation(transform.position + dir * bolt + Vector3.up * piece.height * (1f - 0.5f * p),
                        Quaternion.LookRotation(dir) * piece.spin);
                    piece.transform.localScale = Vector3.one * piece.size * (1f + 0.5f * p);
                    Color color = BoltColor;
                    // Opaque until p = 0.6, then a linear fade, so p = 0.8 gives 0.5.
                    color.a = p < 0.6f ? 1f : (1f - p) / 0.4f;
                    block.SetColor(GohanSZAura.TintId, color);
                    piece.renderer.SetPropertyBlock(block);
                }
            }
            if (flash)
                flash.intensity = 14f * inv * inv;
        }
    }
}
