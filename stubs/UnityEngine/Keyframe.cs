// Stand-in for the host: UnityEngine's Keyframe (the engine can't be had here).
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        internal float time;
        internal float value;
        internal float inTangent;
        internal float outTangent;

        // A key with flat tangents.
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        internal Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }
}
