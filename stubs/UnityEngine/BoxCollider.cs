// Stand-in for the host: UnityEngine's BoxCollider (the engine can't be had here).
namespace UnityEngine
{
    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
    }
}
