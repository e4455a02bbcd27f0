// Stand-in for the host: the game's DamageSource flags, the skill slot a hit comes from (the game can't be had here).
using System;

namespace RoR2
{
    [Flags]
    public enum DamageSource : uint
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8,
    }
}
