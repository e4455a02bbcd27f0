// Stand-in for the host: UnityEngine's MessageBase, a network message that writes and reads its own fields (the engine can't be had here).
namespace UnityEngine.Networking
{
    public abstract partial class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }

        public virtual void Deserialize(NetworkReader reader) { }
    }
}
