// Stand-in for the host: UnityEngine's NetworkBehaviour, a behaviour on a networked object (the engine can't be had here).
namespace UnityEngine.Networking
{
    // Answers from the object's NetworkIdentity (added if missing, as the engine's RequireComponent does).
    public partial class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity Identity
        {
            get
            {
                if (!gameObject) return null;
                return GetComponent<NetworkIdentity>() ?? gameObject.AddComponent<NetworkIdentity>();
            }
        }

        public NetworkInstanceId netId => Identity ? Identity.netId : default(NetworkInstanceId);

        // The owning client's connection (the server's end of it): for a player object, that player's.
        public NetworkConnection connectionToClient => Identity ? Identity.clientAuthorityOwner : null;
    }
}
