// Stand-in for the host: UnityEngine's LayerMask (the engine can't be had here).
namespace UnityEngine
{
    // A bit per layer; converts to and from the int the physics queries take.
    public partial struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }
}
