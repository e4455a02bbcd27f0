// Stand-in for the host: UnityEngine's MeshRenderer (the engine can't be had here).
namespace UnityEngine
{
    public partial class MeshRenderer : Renderer
    {
    }
}
