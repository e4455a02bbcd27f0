// Stand-in for the host: UnityEngine's Rigidbody (the engine can't be had here).
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2,
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3,
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    // A data holder: what is set is kept; forces change the velocity as one physics step would, and nothing
    // is simulated beyond that.
    public partial class Rigidbody : Component
    {
        private float m_Mass = 1f;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public float mass
        {
            get => m_Mass;
            set => m_Mass = Mathf.Max(value, 1e-7f);
        }
    }
}
