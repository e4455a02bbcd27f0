// Stand-in for the host: UnityEngine's Joint (the engine can't be had here).
namespace UnityEngine
{
    // A data holder: joints keep what is set; nothing is simulated.
    public partial class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        public Vector3 axis { get; set; } = Vector3.right;
    }
}
