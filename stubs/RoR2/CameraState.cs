// Stand-in for the host: the game's CameraState, where a camera rig puts its camera for a frame (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }
}
