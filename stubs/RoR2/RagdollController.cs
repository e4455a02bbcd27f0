// Stand-in for the host: the game's RagdollController, the bones of a model's ragdoll (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
    }
}
