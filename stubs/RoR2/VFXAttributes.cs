// Stand-in for the host: the game's VFXAttributes, an effect's priority and intensity for the effect budget (the game can't be had here).
namespace RoR2
{
    public partial class VFXAttributes : UnityEngine.MonoBehaviour
    {
        public enum VFXPriority
        {
            Low,
            Medium,
            Always
        }

        public enum VFXIntensity
        {
            Low,
            Medium,
            High
        }

        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }
}
