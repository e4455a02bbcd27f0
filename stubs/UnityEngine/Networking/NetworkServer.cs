// Stand-in for the host: UnityEngine's NetworkServer, the game's server with its connections and spawned objects (the engine can't be had here).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    // UNet in-process. The host calls StartHost (the server and the host's own client, connection 0),
    // AddRemoteClient (a further player: connection 1, 2...) and Shutdown. Nothing goes over a socket and no
    // thread runs: a message sent on either end is written with a NetworkWriter and read at once (synchronously,
    // inside Send) by the handler registered on the other end, through a NetworkReader over those bytes; a
    // message with no handler there is dropped. A handler's exception is logged and does not reach the sender.
    //
    // Every side shares one world, so there is one registry of spawned objects: an object gets its netId when
    // spawned, or when its id is first asked for while the server runs and it is active in the scene.
    public partial class NetworkServer
    {
        private static readonly List<NetworkConnection> connectionList = new List<NetworkConnection>();
        private static readonly ReadOnlyCollection<NetworkConnection> readOnlyConnections = connectionList.AsReadOnly();
        private static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        private static readonly List<NetworkClient> clients = new List<NetworkClient>();
        private static uint nextNetId = 1;

        public static bool active { get; private set; }

        // The server's ends of the links, indexed by connectionId: 0 is the host's own client.
        public static ReadOnlyCollection<NetworkConnection> connections => readOnlyConnections;

        // Host-facing: when set, each delivered message is described to it (e.g. the example prints them).
        public static Action<string> messageLog;

        // ---- host API ----

        // Starts the server with the host's own client connected and ready (connection 0), and the
        // NetworkManager.singleton holding that client. Returns the client (the running one if already started).
        public static NetworkClient StartHost()
        {
            if (active) return clients[0];
            active = true;
            NetworkClient client = Connect();
            ClientScene.ready = true;
            if (!NetworkManager.singleton)
            {
                var go = new GameObject("NetworkManager");
                Object.DontDestroyOnLoad(go);
                NetworkManager.singleton = go.AddComponent<NetworkManager>();
            }
            NetworkManager.singleton.client = client;
            return client;
        }

        // A further player's client, connected and ready; its server-side end is
        // connections[client.connection.connectionId]. Null when no server runs.
        public static NetworkClient AddRemoteClient()
        {
            if (!active)
            {
                Debug.LogError("AddRemoteClient: no server is running");
                return null;
            }
            return Connect();
        }

        // Stops everything: links cut, clients and server inactive, handlers and spawned ids forgotten.
        public static void Shutdown()
        {
            foreach (NetworkConnection serverEnd in connectionList)
            {
                if (serverEnd.m_Peer != null) serverEnd.m_Peer.m_Peer = null;
                serverEnd.m_Peer = null;
                serverEnd.isReady = false;
            }
            connectionList.Clear();
            clients.Clear();
            handlers.Clear();
            spawned.Clear();
            active = false;
            ClientScene.ready = false;
            if (NetworkManager.singleton) NetworkManager.singleton.client = null;
        }

        private static NetworkClient Connect()
        {
            int id = connectionList.Count;
            var client = new NetworkClient();
            var clientEnd = new NetworkConnection(id, client);
            var serverEnd = new NetworkConnection(id, null) { isReady = true };
            clientEnd.m_Peer = serverEnd;
            serverEnd.m_Peer = clientEnd;
            client.connection = clientEnd;
            connectionList.Add(serverEnd);
            clients.Add(client);
            return client;
        }

        // The host's own connection (server end), while a session runs.
        internal static NetworkConnection HostConnection => connectionList.Count > 0 ? connectionList[0] : null;

        // ---- messages ----

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        internal static NetworkMessageDelegate HandlerFor(short msgType)
            => handlers.TryGetValue(msgType, out NetworkMessageDelegate handler) ? handler : null;

        // ---- spawned objects ----

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = IdentityOf(obj, "Spawn");
            if (identity) EnsureId(identity, true);
        }

        // Spawns the object owned by the connection (its clientAuthorityOwner): that side has authority over it.
        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            NetworkIdentity identity = IdentityOf(obj, "SpawnWithClientAuthority");
            if (!identity || conn == null || !EnsureId(identity, true)) return false;
            identity.m_Owner = conn;
            return true;
        }

        // Makes the object the connection's player object, owned by it.
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = IdentityOf(player, "AddPlayerForConnection");
            if (!identity || conn == null || !EnsureId(identity, true)) return false;
            identity.m_Owner = conn;
            return true;
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            if (!spawned.TryGetValue(netId.Value, out NetworkIdentity identity)) return null;
            if (!identity)
            {
                spawned.Remove(netId.Value);
                return null;
            }
            return identity.gameObject;
        }

        private static NetworkIdentity IdentityOf(GameObject obj, string caller)
        {
            if (!active)
            {
                Debug.LogError(caller + " for object " + (obj ? obj.name : "null") + ": server is not active");
                return null;
            }
            if (!obj) return null;
            // A network behaviour brings its identity along, as the engine's RequireComponent does.
            return obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();
        }

        // Whether the identity holds a live id; gives it a fresh one when the server runs and it is in the scene
        // (or spawn says so). An id copied along by Instantiate, or left from an earlier session, is not its own.
        internal static bool EnsureId(NetworkIdentity identity, bool spawn)
        {
            if (identity.m_NetId != 0 && spawned.TryGetValue(identity.m_NetId, out NetworkIdentity holder) && ReferenceEquals(holder, identity))
                return true;
            identity.m_NetId = 0;
            identity.m_Owner = null;
            if (!active || !identity || !(spawn || identity.gameObject.activeInHierarchy)) return false;
            identity.m_NetId = nextNetId++;
            spawned[identity.m_NetId] = identity;
            return true;
        }
    }
}
