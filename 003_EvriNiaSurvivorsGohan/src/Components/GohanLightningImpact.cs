/*
 * Creates a lightning burst at a point, preferring the bundled bolt burst and returning at once
 * when that succeeds. Otherwise a component is built holding a point light and eight two-point
 * streaks, and several GohanLightning bolts are spawned outward from the point. The component
 * redraws the streaks each frame as they widen, shorten in width and fade, until its object is
 * destroyed just after its lifetime.
 */
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    /// <summary>
    /// Lightning burst at a point: the bundled bolt burst when available,
    /// otherwise a bright flash and a starburst of white-hot streaks radiating
    /// from the origin plus secondary bolts. Self-destructs.
    /// </summary>
    public class GohanLightningImpact : MonoBehaviour
    {
        private const int streakCount = 8;

        private float scale;
        private float lifetime;
        private float age;
        private Light flash;
        private LineRenderer[] streaks;
        private Vector3[] streakDirs;

        public static void Create(Vector3 position, float scale, Vector3 facing)
        {
            // The clamp also sets the bundled burst's bolt count: scale 1 gives 7 bolts, scale 4
            // gives 16.
            scale = Mathf.Clamp(scale, 0.5f, 4f);
            if (GohanSZBoltBurst.TryCreate(position, facing, scale, Mathf.RoundToInt(4f + 3f * scale)))
                return;
            var impact = new GameObject("GohanLightningImpact") { transform = { position = position } }.AddComponent<GohanLightningImpact>();
            impact.scale = scale;
            // Scale 1 lasts 0.2 s; scale 4 lasts 0.32 s.
            impact.lifetime = 0.16f + 0.04f * scale;
            impact.Build();

            // Secondary streaks peeling off, biased along the facing direction.
            var facingNormal = facing.sqrMagnitude > 0.01f ? facing.normalized : Vector3.zero;
            // More secondary bolts for large bursts, e.g. 9 at scale 2 and 6 at scale 1.
            int count = scale > 1.6f ? 9 : 6;
            for (int i = 0; i < count; i++)
            {
                // A facing of length 0.1 or less was reduced to zero above, so those bolts spread
                // evenly in all directions.
                var dir = (Random.onUnitSphere + facingNormal * 0.7f).normalized;
                float length = Random.Range(0.9f, 1.9f) * scale;
                GohanLightning.Spawn(
                    position + dir * 0.12f * scale,
                    position + dir * length,
                    width: 0.045f * scale,
                    lifetime: Random.Range(0.15f, 0.26f),
                    forks: 1,
                    jitter: 0.2f,
                    white: i % 2 == 0);
            }
        }

        private void Build()
        {
            this.flash = this.gameObject.AddComponent<Light>();
            this.flash.type = LightType.Point;
            this.flash.color = Color.Lerp(GohanVFX.mid, Color.white, 0.4f);
            this.flash.range = 5f * this.scale;
            this.flash.intensity = 9f;

            this.streaks = new LineRenderer[streakCount];
            this.streakDirs = new Vector3[streakCount];
            for (int i = 0; i < streakCount; i++)
            {
                // Each direction is fixed at build; Draw changes only the streak's extent, width
                // and alpha.
                this.streakDirs[i] = UnityEngine.Random.onUnitSphere;
                var color = i % 2 == 0 ? Color.white : GohanVFX.bright;
                this.streaks[i] = GohanKiDraw.MakeLine(this.transform, "Streak",
                    color, 0.09f * this.scale, 2);
            }
            this.Draw();

            Destroy(this.gameObject, this.lifetime + 0.05f);
        }

        private void Update()
        {
            this.age += Time.deltaTime;
            this.Draw();
        }

        /// <summary>
        /// Each streak juts outward from just clear of the center and fades,
        /// so the burst reads as a point of light exploding outward.
        /// </summary>
        private void Draw()
        {
            float fade = Mathf.Clamp01(this.age / this.lifetime);
            float envelope = 1f - fade;
            var center = this.transform.position;
            for (int i = 0; i < streakCount; i++)
            {
                // At scale 1 and half the lifetime, inner is 0.3 and outer is 0.9 for even streaks
                // and 0.585 for odd ones.
                float inner = 0.15f * this.scale * (1f + fade * 2f);
                float outer = (0.45f + 0.9f * fade) * this.scale * (i % 2 == 0 ? 1f : 0.65f);
                this.streaks[i].SetPosition(0, center + this.streakDirs[i] * inner);
                this.streaks[i].SetPosition(1, center + this.streakDirs[i] * outer);
                this.streaks[i].widthMultiplier = 0.09f * this.scale * envelope;
                GohanKiDraw.SetAlpha(this.streaks[i],
                    i % 2 == 0 ? Color.white : GohanVFX.bright, envelope);
            }

            if (this.flash)
                this.flash.intensity = 9f * envelope * envelope;
        }
    }
}
