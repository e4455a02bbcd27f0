// Stand-in for the host: UnityEngine's AnimatorStateInfo and AnimatorTransitionInfo (the engine can't be had here).
namespace UnityEngine
{
    // A state as an animator layer plays it: which state, how far (normalizedTime counts the loops: 2.5 is half
    // way through the third), and how long it lasts at its current speed.
    public partial struct AnimatorStateInfo
    {
        internal int m_ShortNameHash;
        internal int m_FullPathHash;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal bool m_Loop;

        public int shortNameHash => m_ShortNameHash;
        public int fullPathHash => m_FullPathHash;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public bool loop => m_Loop;

        // The state's own name or its full path ("Layer.State").
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return m_FullPathHash != 0 && (hash == m_FullPathHash || hash == m_ShortNameHash);
        }
    }

    // A crossfade under way on a layer: normalizedTime runs from 0 to 1 over the fade.
    public partial struct AnimatorTransitionInfo
    {
        internal float m_NormalizedTime;

        public float normalizedTime => m_NormalizedTime;
    }
}
