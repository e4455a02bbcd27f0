// Stand-in for the host: UnityEngine's Canvas (the engine can't be had here).
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    // The root of a UI: nothing is drawn; a root canvas in screen space gives its rect the screen's size.
    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform != null ? transform.parent : null; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        // The canvas nearest the root among this one and those above it.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform != null ? transform.parent : null; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }
}
