// Stand-in for the host: UnityEngine's GradientAlphaKey (the engine can't be had here).
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }
}
