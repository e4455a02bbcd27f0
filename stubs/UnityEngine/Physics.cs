// Stand-in for the host: UnityEngine's Physics queries (the engine can't be had here).
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }

    // The world is a flat ground at height 0 on the world layer, and nothing else is solid: a query hits that
    // ground when it reaches it within its distance and its layer mask takes the world layer. As in Unity, a
    // cast that starts inside the ground (below it) does not hit it.
    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        // The game's LayerIndex.world.
        internal const int WorldLayer = 11;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastToGround(origin, direction, 0f, maxDistance, layerMask, out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastToGround(origin, direction, Mathf.Max(0f, radius), maxDistance, layerMask, out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return CastToGround(start, d, 0f, d.magnitude, layerMask, out _);
        }

        // A sphere of the radius (0: a ray) swept from origin along direction meets the ground when its centre
        // comes down to the radius' height.
        private static bool CastToGround(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            if ((layerMask & (1 << WorldLayer)) == 0) return false;
            float length = direction.magnitude;
            if (length < 1e-6f) return false;
            Vector3 dir = direction / length;
            float above = origin.y - radius;
            if (above < 0f || dir.y >= 0f) return false;
            float distance = above / -dir.y;
            if (distance > maxDistance) return false;
            Vector3 centre = origin + dir * distance;
            hit = new RaycastHit
            {
                point = new Vector3(centre.x, 0f, centre.z),
                normal = Vector3.up,
                distance = distance,
            };
            return true;
        }
    }
}
