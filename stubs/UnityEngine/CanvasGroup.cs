// Stand-in for the host: UnityEngine's CanvasGroup (the engine can't be had here).
namespace UnityEngine
{
    // A data holder: the group's alpha and input flags are kept; nothing is drawn.
    public partial class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }
    }
}
