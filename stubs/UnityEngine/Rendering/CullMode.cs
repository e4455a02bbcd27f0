// Stand-in for the host: UnityEngine.Rendering's CullMode (the engine can't be had here).
namespace UnityEngine.Rendering
{
    public enum CullMode { Off = 0 }
}
