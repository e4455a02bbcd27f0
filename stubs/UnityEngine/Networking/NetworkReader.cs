// Stand-in for the host: UnityEngine's NetworkReader, which reads a message's bytes back (the engine can't be had here).
using System;

namespace UnityEngine.Networking
{
    // Reads what NetworkWriter wrote, in the same format. Reading past the end throws, as the engine does.
    public partial class NetworkReader
    {
        private readonly byte[] buffer;
        private int position;

        public NetworkReader(byte[] buffer)
        {
            this.buffer = buffer ?? new byte[0];
        }

        public byte ReadByte()
        {
            if (position >= buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range: position " + position + " of " + buffer.Length);
            return buffer[position++];
        }

        public bool ReadBoolean() => ReadByte() != 0;

        public int ReadInt32()
        {
            int value = ReadByte();
            value |= ReadByte() << 8;
            value |= ReadByte() << 16;
            value |= ReadByte() << 24;
            return value;
        }

        public float ReadSingle() => BitConverter.Int32BitsToSingle(ReadInt32());

        public Vector3 ReadVector3()
        {
            float x = ReadSingle(), y = ReadSingle(), z = ReadSingle();
            return new Vector3(x, y, z);
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

        // The spawned object with the id read, or null (none written, or gone).
        public GameObject ReadGameObject()
        {
            NetworkInstanceId id = ReadNetworkId();
            return id.IsEmpty() ? null : NetworkServer.FindLocalObject(id);
        }

        internal ushort ReadUInt16()
        {
            int value = ReadByte();
            value |= ReadByte() << 8;
            return (ushort)value;
        }

        private uint ReadPackedUInt32()
        {
            byte a0 = ReadByte();
            if (a0 < 241) return a0;
            if (a0 <= 248) return 240u + 256u * (uint)(a0 - 241) + ReadByte();
            if (a0 == 249)
            {
                uint high = ReadByte();
                return 2288u + 256u * high + ReadByte();
            }
            uint value = ReadByte();
            value |= (uint)ReadByte() << 8;
            value |= (uint)ReadByte() << 16;
            if (a0 == 250) return value;
            if (a0 == 251) return value | (uint)ReadByte() << 24;
            throw new IndexOutOfRangeException("NetworkReader: bad packed uint lead byte " + a0);
        }
    }
}
