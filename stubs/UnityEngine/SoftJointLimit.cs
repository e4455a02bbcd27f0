// Stand-in for the host: UnityEngine's SoftJointLimit (the engine can't be had here).
namespace UnityEngine
{
    public partial struct SoftJointLimit
    {
        // The limit, in degrees.
        public float limit { get; set; }
    }
}
