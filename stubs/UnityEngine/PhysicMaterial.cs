// Stand-in for the host: UnityEngine's PhysicMaterial (the engine can't be had here).
namespace UnityEngine
{
    // A data holder: a named surface that colliders refer to; nothing is simulated.
    public partial class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { m_Name = name ?? ""; }
    }
}
