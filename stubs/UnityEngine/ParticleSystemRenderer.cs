// Stand-in for the host: UnityEngine's ParticleSystemRenderer (the engine can't be had here).
namespace UnityEngine
{
    public partial class ParticleSystemRenderer : Renderer
    {
    }
}
