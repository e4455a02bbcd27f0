// Stand-in for the host: the game's ProcChainMask, the procs already in a chain of hits (the game can't be had here).
using System;

namespace RoR2
{
    [Serializable]
    public partial struct ProcChainMask
    {
    }
}
