// Stand-in for the host: UnityEngine's Camera, a holder of its view settings; nothing is drawn (the engine can't be had here).
namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        // Called for each camera before it would draw (the frame loop calls RunPreCull once a frame).
        public static CameraCallback onPreCull;

        public float fieldOfView { get; set; } = 60f;

        /// <summary>The first enabled camera on an active object tagged MainCamera; null when none.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in FrameLoop.AllGameObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam && cam.enabled) return cam;
                }
                return null;
            }
        }

        // For the host: onPreCull for every enabled camera on an active object, as the engine does
        // each frame before drawing.
        internal static void RunPreCull()
        {
            foreach (GameObject go in FrameLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Camera cam in go.GetComponents<Camera>())
                    if (cam && cam.isActiveAndEnabled) onPreCull?.Invoke(cam);
            }
        }
    }
}
