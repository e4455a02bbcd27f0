// Stand-in for the host: the game's DamageType flags (the game can't be had here).
using System;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        BypassArmor = 2,
        Stun1s = 32,
        BypassBlock = 64,
    }
}
