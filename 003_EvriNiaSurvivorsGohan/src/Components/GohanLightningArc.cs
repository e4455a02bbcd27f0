using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    /// <summary>
    /// A single charged arc from one point to another: a white and a colored
    /// <see cref="GohanLightning"/> bolt plus an impact flash at the end.
    /// </summary>
    public static class GohanLightningArc
    {
        public static void Create(Vector3 from, Vector3 to, float width = 0.06f)
        {
            // A white streak and a narrower, jumpier, shorter-lived colored one overlap, then a
            // flash at the end faces along the arc.
            GohanLightning.Spawn(from, to, width, 0.3f, forks: 1, jitter: 0.16f, white: true);
            GohanLightning.Spawn(from, to, width * 0.8f, 0.26f, forks: 1, jitter: 0.22f, white: false);

            GohanLightningImpact.Create(to, 0.9f, to - from);
        }
    }
}
