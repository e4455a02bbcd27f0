// Stand-in for the host: UnityEngine.Rendering's LightProbeUsage (the engine can't be had here).
namespace UnityEngine.Rendering
{
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
}
