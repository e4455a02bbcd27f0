// Stand-in for the host: UnityEngine's RaycastHit (the engine can't be had here).
namespace UnityEngine
{
    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }
}
