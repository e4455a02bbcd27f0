// Stand-in for the host: the game's EffectData, what an effect is told when it spawns (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Vector3 start;
        public GameObject rootObject;

        internal EffectData Clone() => (EffectData)MemberwiseClone();
    }
}
