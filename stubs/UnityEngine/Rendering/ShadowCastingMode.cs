// Stand-in for the host: UnityEngine.Rendering's ShadowCastingMode (the engine can't be had here).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
}
