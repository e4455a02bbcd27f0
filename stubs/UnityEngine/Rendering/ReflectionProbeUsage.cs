// Stand-in for the host: UnityEngine.Rendering's ReflectionProbeUsage (the engine can't be had here).
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
}
