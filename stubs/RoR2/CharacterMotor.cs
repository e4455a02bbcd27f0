// Stand-in for the host: the game's CharacterMotor, which moves a body over the world's flat ground at height 0 (the game can't be had here).
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    // Moves after the states and other scripts have set velocity and moveDirection in the fixed step.
    [DefaultExecutionOrder(100)]
    public partial class CharacterMotor : UnityEngine.Networking.NetworkBehaviour
    {
        public Vector3 velocity;
        public Vector3 rootMotion;
        public Vector3 moveDirection;
        public float walkSpeedPenaltyCoefficient = 1f;
        public float airControl = 0.25f;
        public bool disableAirControlUntilCollision;
        public int jumpCount;

        public bool isGrounded { get; private set; }
        public KinematicCharacterMotor Motor { get; private set; }

        private CharacterBody body;

        public float walkSpeed => (body ? body.moveSpeed : 7f) * walkSpeedPenaltyCoefficient;

        // The body's capsule: its centre stands this high above its feet times two.
        internal float capsuleHeight
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                return capsule ? capsule.height : 2f;
            }
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            Motor = new KinematicCharacterMotor(transform);
        }

        private void Start() => body = GetComponent<CharacterBody>();

        // Steers toward moveDirection × walk speed (less in the air), falls under gravity, moves by velocity and
        // root motion, and stands on the ground: landing ends the fall and gives the jumps back.
        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            bool steer = !body || ((!body.healthComponent || body.healthComponent.alive) && !Held());
            Vector3 target = steer ? new Vector3(moveDirection.x, 0f, moveDirection.z) * walkSpeed : Vector3.zero;
            float accel = body ? body.acceleration : 80f;
            if (!isGrounded) accel *= disableAirControlUntilCollision ? 0f : airControl;
            Vector3 flat = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), target, accel * dt);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (!isGrounded) velocity += Physics.gravity * dt;

            Vector3 position = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;

            float half = capsuleHeight * 0.5f;
            bool wasGrounded = isGrounded;
            bool mayStand = Time.fixedTime >= Motor.ungroundedUntil && velocity.y <= 0f;
            if (position.y - half <= 0f || (wasGrounded && mayStand && position.y - half < 0.05f))
            {
                position.y = half;
                if (velocity.y < 0f) velocity.y = 0f;
                isGrounded = mayStand;
            }
            else isGrounded = false;

            if (isGrounded && !wasGrounded)
            {
                jumpCount = 0;
                disableAirControlUntilCollision = false;
            }
            transform.position = position;
        }

        private bool Held()
        {
            SetStateOnHurt hurt = GetComponent<SetStateOnHurt>();
            return hurt && hurt.held;
        }
    }
}
