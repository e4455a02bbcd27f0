// Stand-in for the host: the hook events generated for the game's CameraRigController (the game's modding API can't be had here).
using System.Collections.Generic;

namespace On.RoR2
{
    public static partial class CameraRigController
    {
        public delegate void orig_SetCameraState(global::RoR2.CameraRigController self, global::RoR2.CameraState cameraState);
        public delegate void hook_SetCameraState(orig_SetCameraState orig, global::RoR2.CameraRigController self, global::RoR2.CameraState cameraState);

        private static readonly List<hook_SetCameraState> setCameraState = new List<hook_SetCameraState>();

        public static event hook_SetCameraState SetCameraState
        {
            add => setCameraState.Add(value);
            remove => setCameraState.Remove(value);
        }

        // The game's method calls this with its own body as the innermost orig; each hook wraps those added before it.
        internal static void CallSetCameraState(global::RoR2.CameraRigController self, global::RoR2.CameraState cameraState, orig_SetCameraState original)
        {
            orig_SetCameraState call = original;
            foreach (hook_SetCameraState hook in setCameraState.ToArray())
            {
                orig_SetCameraState inner = call;
                call = (s, c) => hook(inner, s, c);
            }
            call(self, cameraState);
        }
    }
}
