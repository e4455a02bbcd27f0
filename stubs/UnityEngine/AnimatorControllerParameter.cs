// Stand-in for the host: UnityEngine's AnimatorControllerParameter (the engine can't be had here).
namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    // A parameter the controller declares: its name, type and starting value.
    public partial class AnimatorControllerParameter
    {
        internal float m_DefaultValue;   // a float, an int, or a bool as 0 / 1

        public string name { get; internal set; }
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; internal set; }
    }
}
