// Stand-in for the host: the game's Wave, a sine wave for camera shakes (the game can't be had here).
using System;

namespace RoR2
{
    [Serializable]
    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }
}
