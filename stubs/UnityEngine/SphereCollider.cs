// Stand-in for the host: UnityEngine's SphereCollider (the engine can't be had here).
namespace UnityEngine
{
    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
    }
}
