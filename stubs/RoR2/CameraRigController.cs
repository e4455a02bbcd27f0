// Stand-in for the host: the game's CameraRigController, a local player's camera following its target body, with that player's HUD (the game can't be had here).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.UI;
using UnityEngine;

namespace RoR2
{
    public partial class CameraRigController : MonoBehaviour
    {
        private static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = instancesList.AsReadOnly();

        private const float Distance = 6f;
        private const float PivotHeight = 1.5f;
        private const float BaseFov = 60f;

        /// <summary>The camera this rig drives.</summary>
        public Camera sceneCam;

        /// <summary>The object the camera follows: the player's body.</summary>
        public GameObject target;

        public HUD hud;

        private void OnEnable() => instancesList.Add(this);
        private void OnDisable() => instancesList.Remove(this);

        // Each frame the camera sits behind the target looking along its aim.
        private void LateUpdate()
        {
            if (!target) return;
            InputBankTest input = target.GetComponent<InputBankTest>();
            Vector3 aim = input ? input.aimDirection : target.transform.forward;
            if (aim.sqrMagnitude < 1e-6f) aim = Vector3.forward;
            aim.Normalize();
            Vector3 pivot = target.transform.position + Vector3.up * PivotHeight;
            SetCameraState(new CameraState
            {
                position = pivot - aim * Distance,
                rotation = Quaternion.LookRotation(aim, Vector3.up),
                fov = BaseFov,
            });
        }

        private void SetCameraState(CameraState cameraState)
            => On.RoR2.CameraRigController.CallSetCameraState(this, cameraState, (self, state) => self.SetCameraStateOrig(state));

        private void SetCameraStateOrig(CameraState cameraState)
        {
            if (!sceneCam) return;
            sceneCam.transform.SetPositionAndRotation(cameraState.position, cameraState.rotation);
            sceneCam.fieldOfView = cameraState.fov;
        }

        // A local player's rig in the current scene: its camera, following the player's body, and its HUD.
        internal static CameraRigController Create(LocalUser viewer)
        {
            var go = new GameObject("CameraRig");
            CameraRigController rig = go.AddComponent<CameraRigController>();
            var cam = new GameObject("Scene Camera");
            cam.transform.SetParent(go.transform, false);
            rig.sceneCam = cam.AddComponent<Camera>();
            rig.target = viewer.cachedBody ? viewer.cachedBody.gameObject : null;
            rig.hud = HUD.Create(viewer.cachedMaster);
            return rig;
        }
    }
}
