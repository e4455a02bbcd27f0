// Stand-in for the host: UnityEngine's AnimationClip (the engine can't be had here).
namespace UnityEngine
{
    // A named clip with its length in seconds; the animator's states play for that long.
    public partial class AnimationClip : Object
    {
        public float length { get; internal set; }
    }
}
