using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // Shared line-drawing helpers for Gohan's effects.
    // We draw dense LineRenderers by hand (no particle systems, no asset bundles):
    // a lot of thin additive strokes read as glowing energy on their own.
    public static class GohanKiDraw
    {
        // Material shared by all line effects.
        public static Material lineMaterial;

        public static LineRenderer MakeLine(Transform parent, string name, Color color, float width, int points)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var line = go.AddComponent<LineRenderer>();
            // Points are given in world space, so moving or rotating the line's GameObject does
            // not move them.
            line.useWorldSpace = true;
            line.positionCount = points;
            line.widthMultiplier = width;
            line.numCapVertices = 4;
            line.numCornerVertices = 2;
            line.alignment = LineAlignment.View;
            line.textureMode = LineTextureMode.Stretch;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.startColor = color;
            line.endColor = color;
            // Without lineMaterial set, the renderer keeps its default material.
            if (lineMaterial) line.sharedMaterial = lineMaterial;
            return line;
        }

        public static void SetAlpha(LineRenderer line, Color baseColor, float alpha)
        {
            Color c = baseColor;
            // The base colour's own alpha is kept and scaled, not replaced.
            c.a = baseColor.a * alpha;
            line.startColor = c;
            line.endColor = c;
        }
    }

    // A glowing Ki beam between two fixed points: a bright core plus two
    // spirals of energy that wind around it, briefly, fading out fast.
    public class GohanSpiralBeam : UnityEngine.MonoBehaviour
    {
        private const float lifetime = 0.75f;
        private const float radius = 0.85f; // orbit radius of the spiral around the core
        private const float turnsPerMeter = 0.22f; // spiral density

        private Vector3 start;
        private Vector3 end;
        private float age;
        private LineRenderer core;
        private LineRenderer spiralA;
        private LineRenderer spiralB;
        private Light glow;

        public static void Create(Vector3 start, Vector3 end)
        {
            var go = new GameObject("GohanSpiralBeam");
            var beam = go.AddComponent<GohanSpiralBeam>();
            beam.start = start;
            beam.end = end;
            beam.Build();
        }

        private void Build()
        {
            // Five points per metre, clamped to 24–900: a 20 m beam gets 100, and beyond 180 m the
            // count stays at 900.
            int steps = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(start, end) * 5f), 24, 900);
            core = GohanKiDraw.MakeLine(transform, "Core", GohanVFX.bright, 0.9f, 2);
            spiralA = GohanKiDraw.MakeLine(transform, "SpiralA", GohanVFX.mid, 0.32f, steps);
            // Multiplying a Color scales alpha too, so this spiral's base alpha is 1.6 times
            // deep's.
            spiralB = GohanKiDraw.MakeLine(transform, "SpiralB", GohanVFX.deep * 1.6f, 0.26f, steps);
            transform.position = start;

            glow = gameObject.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = GohanVFX.mid;
            glow.range = 12f;
            glow.intensity = 6f;

            UpdateLines();
            // Removed at 0.8 s, just after the 0.75 s lifetime when fade reaches 0.
            Destroy(gameObject, 0.8f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            UpdateLines();
        }

        private void UpdateLines()
        {
            float t = Mathf.Clamp01(age / lifetime);
            // 1 − t² fades slowly at first and fast at the end, giving 0.75 at half life.
            float fade = 1f - t * t;

            // straight core, brighter at launch
            core.SetPosition(0, start);
            core.SetPosition(1, end);
            core.widthMultiplier = 0.9f * (1f - t);
            GohanKiDraw.SetAlpha(core, GohanVFX.bright, fade);

            Vector3 axis = end - start;
            float length = axis.magnitude;
            // Under 1 cm the beam has no direction, so the spirals, their widths and the glow are
            // not updated.
            if (length < 0.01f) return;
            axis /= length;

            // frame perpendicular to the beam so the spiral hugs it
            Vector3 right = Vector3.Cross(axis, Mathf.Abs(axis.y) < 0.95f ? Vector3.up : Vector3.right).normalized;
            Vector3 up = Vector3.Cross(axis, right);

            // 18 radians per second is about 2.9 turns per second.
            float phase = age * 18f; // spiral rotation in radians, advancing over time
            // The orbit grows from 0.85 at launch to 1.36 at the end.
            float orbit = radius * (1f + 0.6f * t); // widens over the beam's lifetime
            int steps = spiralA.positionCount;
            for (int i = 0; i < steps; i++)
            {
                float along = length * i / (steps - 1);
                // At 0.22 turns per metre, a 10 m beam winds about 2.2 times.
                float theta = along * turnsPerMeter * Mathf.PI * 2f + phase;
                Vector3 center = start + axis * along;
                spiralA.SetPosition(i, center + (right * Mathf.Cos(theta) + up * Mathf.Sin(theta)) * orbit);
                // Offset by half a turn so spiral B stays opposite spiral A.
                spiralB.SetPosition(i, center + (right * Mathf.Cos(theta + Mathf.PI) + up * Mathf.Sin(theta + Mathf.PI)) * orbit);
            }
            spiralA.widthMultiplier = 0.32f * (1f - 0.5f * t);
            spiralB.widthMultiplier = 0.26f * (1f - 0.5f * t);
            GohanKiDraw.SetAlpha(spiralA, GohanVFX.mid, fade);
            GohanKiDraw.SetAlpha(spiralB, GohanVFX.deep * 1.6f, fade);

            if (glow) glow.intensity = 6f * fade;
        }
    }

    // An expanding, fading ring of Ki drawn flat on the ground. The ring expands
    // fast then slows (ease-out) and fades out over its lifetime.
    public class GohanShockwaveRing : UnityEngine.MonoBehaviour
    {
        private const int segments = 64;

        private float maxRadius;
        private float lifetime;
        private float width;
        private float age;
        private LineRenderer ring;
        private LineRenderer innerRing;

        public static void Create(Vector3 position, float radius, float lifetime = 0.4f, float width = 0.5f)
        {
            var go = new GameObject("GohanShockwaveRing");
            go.transform.position = position;
            var ring = go.AddComponent<GohanShockwaveRing>();
            // The radius is floored at 0.5.
            ring.maxRadius = Mathf.Max(0.5f, radius);
            ring.lifetime = lifetime;
            ring.width = width;
            // One extra point so the last lands on the first and closes the loop.
            ring.ring = GohanKiDraw.MakeLine(go.transform, "Ring", GohanVFX.mid, width, segments + 1);
            ring.innerRing = GohanKiDraw.MakeLine(go.transform, "Inner", GohanVFX.bright, width * 0.4f, segments + 1);
            // lines face along the transform's z axis, which is tilted to point down so the ring lies flat
            ring.ring.alignment = LineAlignment.TransformZ;
            ring.innerRing.alignment = LineAlignment.TransformZ;
            // The rotation only sets which way the strokes face; the points are world space and
            // laid in the XZ plane in Draw.
            go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            ring.Draw();
            Destroy(go, lifetime + 0.05f);
        }

        private void Update()
        {
            age += UnityEngine.Time.deltaTime;
            Draw();
        }

        private void Draw()
        {
            float t = Mathf.Clamp01(age / lifetime);
            // Quadratic ease-out: at half life the ring is at 75% of maxRadius.
            float eased = 1f - (1f - t) * (1f - t);
            float radius = maxRadius * eased;
            Vector3 center = transform.position;

            for (int i = 0; i <= segments; i++)
            {
                float angle = i * Mathf.PI * 2f / segments;
                Vector3 dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                ring.SetPosition(i, center + dir * radius);
                // The inner ring trails at 82% of the outer radius.
                innerRing.SetPosition(i, center + dir * radius * 0.82f);
            }

            float fade = 1f - t; // linear fade so the ring fades fully by the end
            // The outer ring thins from 1.4 to 0.4 times width, while the inner ring shrinks to
            // nothing.
            ring.widthMultiplier = width * (0.4f + fade);
            innerRing.widthMultiplier = width * 0.4f * fade;
            GohanKiDraw.SetAlpha(ring, GohanVFX.mid, fade);
            GohanKiDraw.SetAlpha(innerRing, GohanVFX.bright, fade);
        }
    }
}
