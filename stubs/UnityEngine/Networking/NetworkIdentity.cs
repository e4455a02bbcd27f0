// Stand-in for the host: UnityEngine's NetworkIdentity, an object's network id and ownership (the engine can't be had here).
namespace UnityEngine.Networking
{
    // Seen from the host, the one side that runs here: the host has authority over what no client owns and
    // over what its own connection (connection 0) owns; another player's objects are that player's.
    public partial class NetworkIdentity : MonoBehaviour
    {
        internal uint m_NetId;
        internal NetworkConnection m_Owner;    // the server's end of the owning client's connection

        // Empty (0) until spawned; see NetworkServer for when an id is given.
        public NetworkInstanceId netId => NetworkServer.EnsureId(this, false) ? new NetworkInstanceId(m_NetId) : default(NetworkInstanceId);

        public bool hasAuthority
            => NetworkServer.EnsureId(this, false) && (m_Owner == null || ReferenceEquals(m_Owner, NetworkServer.HostConnection));

        // The connection that owns the object (NetworkServer.SpawnWithClientAuthority, AddPlayerForConnection), else null.
        public NetworkConnection clientAuthorityOwner => NetworkServer.EnsureId(this, false) ? m_Owner : null;
    }
}
