// Stand-in for the host: the game's BuffDef (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public Sprite iconSprite;
        public bool canStack;
        public bool isDebuff;
        public bool isCooldown;
        public bool isHidden;
    }
}
