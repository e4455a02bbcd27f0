// Stand-in for the host: UnityEngine's NetworkWriter, which writes a message's bytes (the engine can't be had here).
using System;

namespace UnityEngine.Networking
{
    // Little-endian, as the engine writes: byte and bool 1 byte, int and float 4, Vector3 three floats;
    // a NetworkInstanceId (and a GameObject, as its NetworkIdentity's id, 0 for none) as a packed uint.
    public partial class NetworkWriter
    {
        private byte[] buffer = new byte[64];
        private int position;

        public NetworkWriter() { }

        // The bytes written so far.
        public byte[] ToArray()
        {
            var copy = new byte[position];
            Array.Copy(buffer, copy, position);
            return copy;
        }

        // A framed message: a ushort payload size (filled in by FinishMessage), the short type, then the payload.
        public void StartMessage(short msgType)
        {
            position = 0;
            WriteUInt16(0);
            WriteUInt16((ushort)msgType);
        }

        public void FinishMessage()
        {
            int size = position - 4;
            buffer[0] = (byte)size;
            buffer[1] = (byte)(size >> 8);
        }

        public void Write(byte value) => WriteByte(value);

        public void Write(bool value) => WriteByte(value ? (byte)1 : (byte)0);

        public void Write(int value)
        {
            WriteByte((byte)value);
            WriteByte((byte)(value >> 8));
            WriteByte((byte)(value >> 16));
            WriteByte((byte)(value >> 24));
        }

        public void Write(float value) => Write(BitConverter.SingleToInt32Bits(value));

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);

        public void Write(GameObject value)
        {
            NetworkIdentity identity = value ? value.GetComponent<NetworkIdentity>() : null;
            Write(identity ? identity.netId : default(NetworkInstanceId));
        }

        private void WriteUInt16(ushort value)
        {
            WriteByte((byte)value);
            WriteByte((byte)(value >> 8));
        }

        // The engine's packing: small numbers take fewer bytes (up to 240 one byte, up to 2287 two, 67823 three).
        private void WritePackedUInt32(uint value)
        {
            if (value <= 240)
            {
                WriteByte((byte)value);
            }
            else if (value <= 2287)
            {
                WriteByte((byte)((value - 240) / 256 + 241));
                WriteByte((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                WriteByte(249);
                WriteByte((byte)((value - 2288) / 256));
                WriteByte((byte)((value - 2288) % 256));
            }
            else if (value <= 16777215)
            {
                WriteByte(250);
                WriteByte((byte)value);
                WriteByte((byte)(value >> 8));
                WriteByte((byte)(value >> 16));
            }
            else
            {
                WriteByte(251);
                WriteByte((byte)value);
                WriteByte((byte)(value >> 8));
                WriteByte((byte)(value >> 16));
                WriteByte((byte)(value >> 24));
            }
        }

        private void WriteByte(byte value)
        {
            if (position == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
            buffer[position++] = value;
        }
    }
}
