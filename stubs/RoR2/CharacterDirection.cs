// Stand-in for the host: the game's CharacterDirection, which turns a body's model toward where it moves or aims (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class CharacterDirection : UnityEngine.Networking.NetworkBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform;
        public Animator modelAnimator;
        public float turnSpeed = 720f;

        private float yaw;

        // The model's facing on the ground plane; setting it turns the model at once.
        public Vector3 forward
        {
            get => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude < 1e-6f) return;
                yaw = Quaternion.LookRotation(value).eulerAngles.y;
                Apply();
            }
        }

        private void Start()
        {
            if (!targetTransform)
            {
                ModelLocator locator = GetComponent<ModelLocator>();
                targetTransform = locator ? locator.modelBaseTransform : null;
            }
            yaw = (targetTransform ? targetTransform : transform).eulerAngles.y;
        }

        // Turns toward moveVector at turnSpeed degrees a second.
        private void Update()
        {
            Vector3 flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (flat.sqrMagnitude > 1e-6f)
            {
                float delta = Mathf.DeltaAngle(yaw, Quaternion.LookRotation(flat).eulerAngles.y);
                yaw += Mathf.Clamp(delta, -turnSpeed * Time.deltaTime, turnSpeed * Time.deltaTime);
            }
            Apply();
        }

        private void Apply()
        {
            if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }
    }
}
