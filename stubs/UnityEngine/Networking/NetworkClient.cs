// Stand-in for the host: UnityEngine's NetworkClient, a player's link to the server (the engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    // Made by the host through NetworkServer.StartHost (the host's own client) and NetworkServer.AddRemoteClient
    // (a further player). Handlers belong to the client object.
    public partial class NetworkClient
    {
        private readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

        internal NetworkClient() { }

        // This client's end of its link to the server.
        public NetworkConnection connection { get; internal set; }

        public bool isConnected => connection != null && connection.isConnected;

        public bool Send(short msgType, MessageBase msg)
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient Send when not connected to a server");
                return false;
            }
            return connection.Send(msgType, msg);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        internal NetworkMessageDelegate HandlerFor(short msgType)
            => handlers.TryGetValue(msgType, out NetworkMessageDelegate handler) ? handler : null;
    }
}
