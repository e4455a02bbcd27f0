// Stand-in for the host: UnityEngine's NetworkMessage and NetworkMessageDelegate, a message as its handler receives it (the engine can't be had here).
namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public partial class NetworkMessage
    {
        public short msgType;
        // On the server: the server's end of the connection the message came over. On a client: that client's connection.
        public NetworkConnection conn;
        // Positioned at the message's payload.
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }
}
