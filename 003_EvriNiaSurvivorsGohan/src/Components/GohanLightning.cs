using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    /// <summary>
    /// A single branching lightning streak: a glow bolt wrapping a white-hot
    /// core, midpoint-displaced between two points. Straight segments with a
    /// per-segment displacement, re-rolled rapidly so the geometry crackles
    /// rather than reading as a static line. Self-destructs.
    /// </summary>
    public class GohanLightning : MonoBehaviour
    {
        private Vector3 start;
        private Vector3 end;
        private float width;
        private float lifetime;
        private float jitter;
        private float age;
        private float flickerTimer;
        private int segments;

        private LineRenderer glowLine;
        private LineRenderer coreLine;
        private Color glowColor;

        private static readonly Color coreColor = new Color(1f, 1f, 1f, 1f);
        private static readonly Color whiteGlow = new Color(1f, 0.96f, 0.95f, 1f);

        private const float flickerInterval = 0.035f;

        /// <summary>
        /// Spawns a lightning streak from start to end, using the bundled arc
        /// when available, optionally with short forks peeling off midway.
        /// Forks alternate white and colored glows.
        /// </summary>
        public static void Spawn(Vector3 start, Vector3 end, float width, float lifetime,
            int forks = 1, float jitter = 0.18f, bool white = false)
        {
            // Streaks shorter than 2 cm (0.0004 squared) are dropped along with their forks.
            if ((end - start).sqrMagnitude < 0.0004f)
                return;
            // The line fallback is built only when the bundled arc fails. Forks are spawned either
            // way.
            if (!GohanSZArc.TryCreate(start, end, white ? width * 1.25f : width, lifetime))
            {
                var lightning = new GameObject("GohanLightning") { transform = { position = start } }.AddComponent<GohanLightning>();
                lightning.start = start;
                lightning.end = end;
                lightning.width = width;
                // Floored at 0.05 s so the fade in Update never divides by zero.
                lightning.lifetime = Mathf.Max(0.05f, lifetime);
                lightning.jitter = jitter;
                lightning.glowColor = white ? whiteGlow : GohanVFX.mid;
                // White bolts are 25% wider, matching the width given to the bundled arc.
                if (white) lightning.width *= 1.25f;
                lightning.Build();
            }

            // Forks pass forks: 0, so recursion stops after one level.
            for (int i = 0; i < forks; i++)
            {
                var forkPoint = Vector3.Lerp(start, end, Random.Range(0.25f, 0.7f));
                var dir = (end - start).normalized;
                dir = (dir + Random.insideUnitSphere * 0.9f).normalized;
                float forkLength = Vector3.Distance(start, end) * Random.Range(0.3f, 0.5f);
                // A fork starts 25–70% along, is 30–50% as long, 0.6 as wide and lives 0.85 as
                // long. A white parent always gets colored forks, and a colored one gets white
                // forks half the time.
                Spawn(forkPoint, forkPoint + dir * forkLength, width * 0.6f, lifetime * 0.85f,
                    forks: 0, jitter: jitter, white: !white && Random.value < 0.5f);
            }
        }

        private void Build()
        {
            float length = Vector3.Distance(this.start, this.end);
            // About one segment per 16 cm, clamped to 4–18. A 1 m streak gets 7 segments and 8
            // points.
            this.segments = Mathf.Clamp(Mathf.CeilToInt(length / 0.16f), 4, 18);

            // The glow is three times the core width. Both lines hold segments + 1 points, so
            // Reroll can set every index.
            this.glowLine = GohanKiDraw.MakeLine(this.transform, "Glow", this.glowColor, this.width * 3f, this.segments + 1);
            this.coreLine = GohanKiDraw.MakeLine(this.transform, "Core", coreColor, this.width, this.segments + 1);
            this.glowLine.numCapVertices = 2;
            this.coreLine.numCapVertices = 2;
            this.Reroll();

            // Outlives the lifetime by 0.05 s, so the fully faded frame is reached before removal.
            Object.Destroy(this.gameObject, this.lifetime + 0.05f);
        }

        private void Update()
        {
            this.age += Time.deltaTime;
            this.flickerTimer -= Time.deltaTime;
            if (this.flickerTimer <= 0f)
            {
                // The geometry is re-rolled every 35 ms, or every frame when frames are slower
                // than that.
                this.flickerTimer = flickerInterval;
                this.Reroll();
            }

            float fade = Mathf.Clamp01(this.age / this.lifetime);
            // A quadratic falloff: 0.75 at half life and 0 at the end.
            float envelope = 1f - fade * fade;
            // Per-flicker intensity jitter plus the lifetime envelope.
            float flare = Random.Range(0.65f, 1f);
            GohanKiDraw.SetAlpha(this.glowLine, this.glowColor, 0.75f * envelope * flare);
            GohanKiDraw.SetAlpha(this.coreLine, coreColor, envelope * flare);
            // At the end of life the glow narrows to 60% width and the core to 50%.
            this.glowLine.widthMultiplier = this.width * 3f * (0.6f + 0.4f * envelope);
            this.coreLine.widthMultiplier = this.width * (0.5f + 0.5f * envelope);
        }

        /// <summary>
        /// Displaces each interior point perpendicular to the line, scaled by
        /// a sine envelope so the endpoints anchor exactly, applied to both
        /// lines so the glow and core always jitter together.
        /// </summary>
        private void Reroll()
        {
            var axis = this.end - this.start;
            float length = axis.magnitude;
            if (length < 0.001f)
                return;
            axis /= length;

            // Near-vertical lines switch the reference axis to right, so the cross product never
            // degenerates.
            var perp = Vector3.Cross(axis, Mathf.Abs(axis.y) < 0.95f ? Vector3.up : Vector3.right).normalized;
            var up = Vector3.Cross(axis, perp);
            for (int i = 0; i <= this.segments; i++)
            {
                float t = i / (float)this.segments;
                var point = Vector3.Lerp(this.start, this.end, t);
                if (i > 0 && i < this.segments)
                {
                    // Sway peaks mid-line. With jitter 0.18 on a 2 m line, each axis moves up to
                    // 0.36 m.
                    float sway = this.jitter * length * Mathf.Sin(t * Mathf.PI);
                    point += (perp * Random.Range(-1f, 1f)
                           +  up   * Random.Range(-1f, 1f)) * sway;
                }
                this.glowLine.SetPosition(i, point);
                this.coreLine.SetPosition(i, point);
            }
        }
    }
}
