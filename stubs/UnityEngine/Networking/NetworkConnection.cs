// Stand-in for the host: UnityEngine's NetworkConnection, one end of a link between the server and a client (the engine can't be had here).
using System;

namespace UnityEngine.Networking
{
    // In-process: each link is a pair of connections, the server's end (in NetworkServer.connections) and the
    // client's end (NetworkClient.connection), both with the same connectionId. Send hands the message's bytes to
    // the other end at once, where the handler registered for its type reads them (see NetworkServer).
    public partial class NetworkConnection
    {
        public int connectionId;
        // Set on the server's end when the client is ready for messages (at once when it connects here).
        public bool isReady;

        internal NetworkConnection m_Peer;     // the other end; null once disconnected
        internal NetworkClient m_Client;       // the client that owns this end; null on the server's end

        internal NetworkConnection(int connectionId, NetworkClient client)
        {
            this.connectionId = connectionId;
            m_Client = client;
        }

        internal bool isConnected => m_Peer != null;

        public virtual bool Send(short msgType, MessageBase msg)
        {
            if (m_Peer == null || msg == null) return false;
            var writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            m_Peer.Receive(writer.ToArray());
            return true;
        }

        // Reads the frame (size, type) and calls the handler of the receiving side with the payload.
        private void Receive(byte[] bytes)
        {
            var reader = new NetworkReader(bytes);
            reader.ReadUInt16();
            short msgType = (short)reader.ReadUInt16();
            NetworkMessageDelegate handler = m_Client != null ? m_Client.HandlerFor(msgType) : NetworkServer.HandlerFor(msgType);
            NetworkServer.messageLog?.Invoke("UNet message " + msgType + " " + (m_Client != null ? "to client" : "from client")
                + " on connection " + connectionId + (handler != null ? "" : " (no handler)"));
            if (handler == null) return;
            try
            {
                handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader });
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override string ToString() => "connection(" + connectionId + ")";
    }
}
