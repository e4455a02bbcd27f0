// Stand-in for the host: UnityEngine's MeshFilter (the engine can't be had here).
namespace UnityEngine
{
    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
