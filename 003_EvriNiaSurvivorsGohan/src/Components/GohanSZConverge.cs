/*
 * Moves one bolt mesh from a start point to a goal that is read again every frame: the target's
 * position while it exists, otherwise the fixed fallback point. Create sets all state and draws
 * once. Update advances age and destroys the object once age reaches life; until then it redraws
 * with quadratic acceleration, shrinking size, a looping clip and a fade in and out.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace EvriNia.Survivors.Gohan.Components
{
    // One bolt that flies from a foe toward Gohan's core, accelerating and shrinking as it goes,
    // then fades out. It follows the target while it exists, otherwise a fixed fallback point.
    public class GohanSZConverge : MonoBehaviour
    {
        private static readonly Color BoltColor = new Color(0.88f, 0.78f, 1f, 1f);

        private Transform target;
        private Vector3 start;
        private Vector3 fallback;
        /// <summary>
        /// Seconds of flight, floored at 0.05 by Create so the age / life division stays defined.
        /// </summary>
        private float life;
        private float age;
        private float size;
        private int book;
        private Quaternion spin;
        private MeshFilter filter;
        private MeshRenderer meshRenderer;
        private MaterialPropertyBlock block;

        public static void Create(Vector3 start, Transform target, Vector3 fallbackTarget, float size, float life)
        {
            if (!GohanSZAura.EnsureLoaded())
                return;
            GameObject go = new GameObject("GohanSZConverge");
            go.transform.position = start;
            GohanSZConverge converge = go.AddComponent<GohanSZConverge>();
            converge.start = start;
            converge.target = target;
            converge.fallback = fallbackTarget;
            converge.size = size;
            converge.life = Mathf.Max(0.05f, life);
            converge.book = Random.Range(0, GohanSZAura.BoltBooks.Length);
            converge.spin = Random.rotationUniform;
            converge.block = new MaterialPropertyBlock();
            converge.filter = go.AddComponent<MeshFilter>();
            converge.meshRenderer = go.AddComponent<MeshRenderer>();
            converge.meshRenderer.sharedMaterial = GohanSZAura.BoltMaterial;
            converge.meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            converge.meshRenderer.receiveShadows = false;
            converge.meshRenderer.lightProbeUsage = LightProbeUsage.Off;
            converge.meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            converge.Draw();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Destruction is checked before drawing, so the last rendered frame always has t below
            // 1.
            if (age >= life)
            {
                Destroy(gameObject);
                return;
            }
            Draw();
        }

        private void Draw()
        {
            float t = Mathf.Clamp01(age / life);
            // Unity's destroyed-object check sends the bolt to the fallback point if the target
            // vanishes mid-flight.
            Vector3 goal = target ? target.position : fallback;
            // Squaring t makes the bolt accelerate: at half its life it has covered a quarter of
            // the way.
            float flight = t * t;
            Mesh[] clip = GohanSZAura.BoltBooks[book];
            // t * 2 % 1 plays the clip twice per flight, so t = 0.75 on an 8-frame clip gives
            // frame 4.
            filter.sharedMesh = clip[Mathf.Min(clip.Length - 1, (int)((t * 2f % 1f) * clip.Length))];
            transform.SetPositionAndRotation(Vector3.Lerp(start, goal, flight),
                Quaternion.LookRotation((goal - start).sqrMagnitude > 0.0001f ? goal - start : Vector3.forward) * spin);
            // The bolt shrinks with the distance covered, from full size to a quarter, so flight
            // 0.25 gives 0.8125 of size.
            transform.localScale = Vector3.one * size * Mathf.Lerp(1f, 0.25f, flight);
            Color color = BoltColor;
            // The bolt fades in over the first 15% of its life and out over the last 15%: t = 0.05
            // gives 0.33, and t = 0.9 gives 0.67.
            color.a = Mathf.Clamp01(t / 0.15f) * (t < 0.85f ? 1f : (1f - t) / 0.15f);
            block.SetColor(GohanSZAura.TintId, color);
            meshRenderer.SetPropertyBlock(block);
        }
    }
}
