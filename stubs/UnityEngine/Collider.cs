// Stand-in for the host: UnityEngine's Collider (the engine can't be had here).
namespace UnityEngine
{
    // A data holder: nothing but the ground is solid in the stand-in's world, so colliders only keep what is set.
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public PhysicMaterial sharedMaterial { get; set; }
    }
}
