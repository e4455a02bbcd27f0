/*
 * Spawns a short-lived burst of bolt fragments around a point, biased toward an optional
 * direction. Create clamps its inputs and builds one hidden child per fragment. Each fragment gets
 * a random clip from GohanSZAura.BoltBooks, a start delay, a life, a size, an offset and a drift,
 * and a point light goes on the root. Every frame Update advances the shared age, and Draw shows
 * each fragment only inside its own delay-to-delay+life window, stepping its clip frames and
 * sliding it outward while the light fades. A timer destroys the object just after the last
 * fragment ends.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace EvriNia.Survivors.Gohan.Components
{
    // One discharge of Special Z's boss bolt language: each fragment is its own bolt mesh clip,
    // flickering outward from the origin with a short point-light flash.
    public class GohanSZBoltBurst : MonoBehaviour
    {
        private static readonly Color BoltColor = new Color(0.86f, 0.74f, 1f, 1f);
        private static readonly Color FlashColor = new Color(0.62f, 0.38f, 1f);

        /// <summary>
        /// Per-fragment state: book indexes BoltBooks, delay and life are seconds measured against
        /// the burst's age, and offset and drift are world-space displacements from the burst
        /// origin.
        /// </summary>
        private class Piece
        {
            public Transform transform;
            public MeshFilter filter;
            public MeshRenderer renderer;
            public int book;
            public float delay, life, size;
            public Vector3 offset, drift;
            public Quaternion spin;
        }

        private Piece[] pieces;
        private Light flash;
        private float age;
        /// <summary>
        /// Latest end time among the fragments, the max of delay + life, so it is at most 0.08 +
        /// 0.26 = 0.34 seconds.
        /// </summary>
        private float lifetime;
        private float scale;
        /// <summary>
        /// One block is reused for every fragment, and the tint is set on it right before each
        /// renderer's SetPropertyBlock call.
        /// </summary>
        private MaterialPropertyBlock block;

        // Create nothing if the bolt assets did not load.
        public static bool TryCreate(Vector3 position, Vector3 direction, float scale, int count)
        {
            if (!GohanSZAura.EnsureLoaded())
                return false;
            Create(position, direction, scale, count);
            return true;
        }

        /// <summary>
        /// A direction shorter than about 0.01 counts as none, which leaves the spread uniform. A
        /// count of 40 becomes 16, and a scale of 10 becomes 4.
        /// </summary>
        public static void Create(Vector3 position, Vector3 direction, float scale, int count)
        {
            if (!GohanSZAura.EnsureLoaded())
                return;
            GameObject go = new GameObject("GohanSZBoltBurst");
            go.transform.position = position;
            GohanSZBoltBurst burst = go.AddComponent<GohanSZBoltBurst>();
            burst.Build(direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector3.zero,
                Mathf.Clamp(scale, 0.3f, 4f), Mathf.Clamp(count, 1, 16));
        }

        private void Build(Vector3 direction, float scale, int count)
        {
            this.scale = scale;
            block = new MaterialPropertyBlock();
            Mesh[][] books = GohanSZAura.BoltBooks;
            pieces = new Piece[count];
            // The first fragment has no delay, so the initial Draw already shows something.
            for (int i = 0; i < count; i++)
            {
                GameObject item = new GameObject("Bolt");
                item.transform.SetParent(transform, false);
                Piece piece = new Piece
                {
                    transform = item.transform,
                    filter = item.AddComponent<MeshFilter>(),
                    renderer = item.AddComponent<MeshRenderer>(),
                    book = Random.Range(0, books.Length),
                    delay = i == 0 ? 0f : Random.Range(0f, 0.08f),
                    life = Random.Range(0.14f, 0.26f),
                    size = Random.Range(0.4f, 0.8f) * scale,
                    spin = Random.rotationUniform
                };
                // Adding 0.9 times the direction to a random unit vector tilts most fragments
                // toward it; with a zero direction the spread stays uniform.
                Vector3 dir = (Random.onUnitSphere + direction * 0.9f).normalized;
                piece.offset = dir * Random.Range(0.05f, 0.4f) * scale;
                piece.drift = dir * Random.Range(0.6f, 1.6f) * scale;
                piece.renderer.sharedMaterial = GohanSZAura.BoltMaterial;
                piece.renderer.shadowCastingMode = ShadowCastingMode.Off;
                piece.renderer.receiveShadows = false;
                piece.renderer.lightProbeUsage = LightProbeUsage.Off;
                piece.renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
                piece.renderer.enabled = false;
                pieces[i] = piece;
                lifetime = Mathf.Max(lifetime, piece.delay + piece.life);
            }
            flash = gameObject.AddComponent<Light>();
            flash.type = LightType.Point;
            flash.color = FlashColor;
            flash.range = 4f * scale;
            flash.intensity = 5f;
            Draw();
            // Bolt clips hold their final frame rather than self-destructing, so finish here.
            Destroy(gameObject, lifetime + 0.05f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            Draw();
        }

        private void Draw()
        {
            Mesh[][] books = GohanSZAura.BoltBooks;
            Vector3 origin = transform.position;
            foreach (Piece piece in pieces)
            {
                // Normalized progress through this fragment's window: age 0.1, delay 0.04 and life
                // 0.2 give t = 0.3. The fragment is hidden outside 0 to 1.
                float t = (age - piece.delay) / piece.life;
                if (t < 0f || t >= 1f)
                {
                    piece.renderer.enabled = false;
                    continue;
                }
                piece.renderer.enabled = true;
                Mesh[] clip = books[piece.book];
                // The frame index scales t by the clip length, so t = 0.3 on an 8-frame clip shows
                // frame 2; Min keeps the index on the last frame.
                piece.filter.sharedMesh = clip[Mathf.Min(clip.Length - 1, (int)(t * clip.Length))];
                piece.transform.SetPositionAndRotation(origin + piece.offset + piece.drift * t, piece.spin);
                piece.transform.localScale = Vector3.one * piece.size;
                Color color = BoltColor;
                // Opacity stays full until t = 0.7, then fades linearly, so t = 0.85 gives 0.5.
                color.a = t < 0.7f ? 1f : (1f - t) / 0.3f;
                block.SetColor(GohanSZAura.TintId, color);
                piece.renderer.SetPropertyBlock(block);
            }
            if (flash)
            {
                // The light falls from 5 to 0 quadratically over the whole lifetime and is 1.25
                // halfway through. The 0.05 floor keeps the division defined.
                float l = 1f - Mathf.Clamp01(age / Mathf.Max(0.05f, lifetime));
                flash.intensity = 5f * l * l;
            }
        }
    }
}
