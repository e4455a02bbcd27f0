// Stand-in for the host: the game's LayerIndex, its physics layers (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial struct LayerIndex
    {
        public int intVal;

        public LayerMask mask => intVal >= 0 ? (LayerMask)(1 << intVal) : (LayerMask)0;

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex ragdoll = new LayerIndex { intVal = 13 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
    }
}
