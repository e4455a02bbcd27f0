// Stand-in for the host: UnityEngine's NetworkInstanceId, the number the server gives a spawned object (the engine can't be had here).
using System;

namespace UnityEngine.Networking
{
    // 0 is the empty id (not spawned); NetworkServer hands out 1, 2, 3...
    public partial struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        private readonly uint m_Value;

        internal NetworkInstanceId(uint value) { m_Value = value; }

        internal uint Value => m_Value;

        internal bool IsEmpty() => m_Value == 0;

        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);
        public override int GetHashCode() => (int)m_Value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value == b.m_Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value != b.m_Value;
        public override string ToString() => m_Value.ToString();
    }
}
