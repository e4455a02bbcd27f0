// Stand-in for the host: UnityEngine's CapsuleCollider (the engine can't be had here).
namespace UnityEngine
{
    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // The axis the capsule runs along: 0 x, 1 y, 2 z.
        public int direction { get; set; } = 1;
    }
}
