/*
 * Draws a short-lived lightning arc between two world points as a row of bolt meshes plus one
 * point light. TryCreate checks that the shared aura assets are loaded, spawns a GameObject and
 * calls Build. Build lays out the pieces along the line, each with its own start delay, life and
 * sideways offset, and schedules the object's destruction after the last piece ends. Each Update
 * advances the age and re-rolls offsets on the flicker interval. Draw then picks each visible
 * piece's mesh frame from how far through its life it is, fades its tint and dims the light.
 * Reroll reads jitter, u and v, so Build sets those first.
 */
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components {
    //one electric arc between two points in the world, drawn out of the bolt books. the pieces appear
    //staggered along the arc so it crawls from one end to the other; each piece is one bolt-book variant,
    //pushed off the straight line and re-rolled on a timer.
    public class GohanSZArc : MonoBehaviour {
        private const float Flicker = 0.045f;

        /// <summary>
        /// World-space endpoints; each piece is placed by lerping between them, not relative to
        /// this transform.
        /// </summary>
        UnityEngine.Vector3 from;
        UnityEngine.Vector3 to;

        /// <summary>
        /// u and v are unit vectors perpendicular to the arc and to each other, spanning the plane
        /// the pieces stray in.
        /// </summary>
        UnityEngine.Vector3 u;
        UnityEngine.Vector3 v;
        /// <summary>
        /// Largest sideways offset, reached at the arc's midpoint.
        /// </summary>
        float jitter;

        class Piece {
            public UnityEngine.Transform transform;
            public UnityEngine.MeshFilter filter;
            public UnityEngine.MeshRenderer renderer;
            public int book;
            public float t;        //where along the arc, 0..1
            public float delay;    //seconds after the cast starts, spread so the pieces crawl across in order
            public float life;     //how long one piece lingers
            public float size;
            /// <summary>
            /// Seconds left before this piece's offset and spin are re-rolled.
            /// </summary>
            public float reroll;
            public UnityEngine.Vector3 offset;
            public UnityEngine.Quaternion spin;
        }
        Piece[] pieces;

        //one point light at the far end, fading out over the arc's lifetime
        UnityEngine.Light flash;

        float age;
        /// <summary>
        /// Latest delay plus life over all pieces; it drives both destruction and the light fade.
        /// </summary>
        float lifetime;
        float scale;

        UnityEngine.MaterialPropertyBlock block;

        public static bool TryCreate(UnityEngine.Vector3 start, UnityEngine.Vector3 end, float thickness, float life) {
            if (!GohanSZAura.EnsureLoaded()) {
                return false;
            }
            // Endpoints closer than 0.05 draw nothing but still report success; this also keeps
            // Build from dividing by a near-zero distance.
            if ((end - start).sqrMagnitude < 0.0025f) {
                return true;
            }
            var arc = new UnityEngine.GameObject("GohanSZArc");
            arc.transform.position = start;
            arc.AddComponent<GohanSZArc>().Build(start, end, thickness, life);
            return true;
        }

        void Build(UnityEngine.Vector3 start, UnityEngine.Vector3 end, float thickness, float life) {
            from = start;
            to = end;
            var delta = end - start;
            float distance = delta.magnitude;
            var axis = delta / distance;
            // Crossing with up fails for a near-vertical axis, so right is used there instead.
            u = UnityEngine.Vector3.Cross(axis, Mathf.Abs(axis.y) < 0.95f ? UnityEngine.Vector3.up : UnityEngine.Vector3.right).normalized;
            v = UnityEngine.Vector3.Cross(axis, u);
            // A thickness of 0.06 gives scale 1; for example, 0.12 gives 1.8 after clamping.
            scale = Mathf.Clamp(thickness / 0.06f, 0.5f, 1.8f);
            jitter = Mathf.Min(0.35f, distance * 0.06f) * scale;
            block = new UnityEngine.MaterialPropertyBlock();

            //pieces of roughly one bolt-book width, capped so a long arc
            //does not mean hundreds of renderers
            int count = Mathf.Clamp(Mathf.CeilToInt(distance / 0.75f), 2, 18);
            float spacing = distance / count;
            float stagger = Mathf.Clamp(distance * 0.012f, 0.03f, 0.12f);
            var books = GohanSZAura.BoltBooks;

            pieces = new Piece[count];
            for (int i = 0; i < count; i++) {
                var go = new UnityEngine.GameObject("Bolt");
                go.transform.SetParent(transform, false);
                // Each piece sits somewhere in the middle of its own slot, so t stays ordered and
                // inside (0, 1).
                var t = (i + Random.Range(0.2f, 0.8f)) / count;
                var piece = new Piece {
                    transform = go.transform,
                    filter = go.AddComponent<UnityEngine.MeshFilter>(),
                    renderer = go.AddComponent<UnityEngine.MeshRenderer>(),
                    book = Random.Range(0, books.Length),
                    t = t,
                    delay = t * stagger + Random.Range(0f, 0.03f),
                    life = Mathf.Clamp(life * Random.Range(0.6f, 1f), 0.12f, 0.4f),
                    size = Mathf.Min(1.6f, Mathf.Max(0.5f, spacing * 1.3f) * Random.Range(0.85f, 1.15f) * (0.75f + 0.25f * scale)),
                    spin = Random.rotationUniform
                };
                piece.renderer.sharedMaterial = GohanSZAura.BoltMaterial;
                piece.renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                piece.renderer.receiveShadows = false;
                piece.renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                piece.renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                // Hidden until Draw finds the piece's delay has passed.
                piece.renderer.enabled = false;
                Reroll(piece);
                pieces[i] = piece;
                lifetime = Mathf.Max(lifetime, piece.delay + piece.life);
            }

            var lightGo = new UnityEngine.GameObject("Flash");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.position = end;
            flash = lightGo.AddComponent<UnityEngine.Light>();
            flash.type = UnityEngine.LightType.Point;
            flash.color = FlashColor;
            flash.range = 3.5f * scale;
            flash.intensity = 0f;

            // The first Draw turns the light on at full intensity before any Update runs.
            Draw();
            UnityEngine.Object.Destroy(gameObject, lifetime + 0.05f);
        }

        void Reroll(Piece piece) {
            // The sine makes the bow zero at both ends and largest at the middle, so the arc stays
            // pinned to its endpoints.
            float bow = jitter * Mathf.Sin(piece.t * Mathf.PI);
            piece.offset = (u * Random.Range(-1f, 1f) + v * Random.Range(-1f, 1f)) * bow;
            piece.spin = Random.rotationUniform;
            piece.reroll = Flicker;
        }

        void Update() {
            float dt = UnityEngine.Time.deltaTime;
            age += dt;
            foreach (var piece in pieces) {
                piece.reroll -= dt;
                if (piece.reroll <= 0f) {
                    Reroll(piece);
                }
            }
            Draw();
        }

        void Draw() {
            var books = GohanSZAura.BoltBooks;
            foreach (var piece in pieces) {
                // Fraction of this piece's life used; it is negative before the delay and at least
                // 1 once the piece is done.
                float life = (age - piece.delay) / piece.life;
                if (life < 0f || life >= 1f) {
                    piece.renderer.enabled = false;
                    continue;
                }
                piece.renderer.enabled = true;
                var book = books[piece.book];
                // Life selects the frame in the book; for example, with 8 meshes, life 0.5 shows
                // mesh 4. The Min keeps rounding off the end.
                piece.filter.sharedMesh = book[Mathf.Min(book.Length - 1, (int)(life * book.Length))];
                piece.transform.SetPositionAndRotation(UnityEngine.Vector3.Lerp(from, to, piece.t) + piece.offset, piece.spin);
                piece.transform.localScale = UnityEngine.Vector3.one * piece.size;
                var tint = BoltColor;
                // Fully opaque until 65% of life, then linear to zero; life 0.8 gives 0.57, scaled
                // again by a random flicker on each frame.
                tint.a = (life < 0.65f ? 1f : (1f - life) / 0.35f) * Random.Range(0.75f, 1f);
                block.SetColor(GohanSZAura.TintId, tint);
                piece.renderer.SetPropertyBlock(block);
            }
            if (flash) {
                // The 0.05 floor guards the division, and squaring makes the flash drop fast; at
                // half the lifetime it is 1.125.
                float linger = 1f - Mathf.Clamp01(age / Mathf.Max(0.05f, lifetime));
                flash.intensity = 4.5f * linger * linger;
            }
        }

        //same palette family as the electric border (GohanElectricBorder.cs)
        static readonly UnityEngine.Color BoltColor = new UnityEngine.Color(0.88f, 0.78f, 1.0f, 1f);
        static readonly UnityEngine.Color FlashColor = new UnityEngine.Color(0.62f, 0.38f, 1.0f);
    }
}
