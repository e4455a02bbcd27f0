// Stand-in for the host: the character controller package's KinematicCharacterMotor under the game's CharacterMotor (the game can't be had here).
using UnityEngine;

namespace KinematicCharacterController
{
    public partial class KinematicCharacterMotor
    {
        private readonly Transform transform;

        // Until this fixed time the motor does not stand on the ground.
        internal float ungroundedUntil;

        internal KinematicCharacterMotor(Transform transform) => this.transform = transform;

        public void ForceUnground(float time = 0.1f) => ungroundedUntil = Mathf.Max(ungroundedUntil, Time.fixedTime + time);

        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
    }
}
