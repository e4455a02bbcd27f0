// Stand-in for the host: the game's NetworkStateMachine, the list of a networked object's state machines (the game can't be had here).

namespace RoR2
{
    // Every peer here shares one world, so the machines' states are the same objects on all of them and no
    // state change needs sending.
    public partial class NetworkStateMachine : UnityEngine.Networking.NetworkBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }
}
