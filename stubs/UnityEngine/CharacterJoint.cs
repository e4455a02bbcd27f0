// Stand-in for the host: UnityEngine's CharacterJoint (the engine can't be had here).
namespace UnityEngine
{
    public partial class CharacterJoint : Joint
    {
        /// <summary>
        /// Only stored; Unity's physics enforces these settings, nothing here does.
        /// </summary>
        public bool enableProjection { get; set; }
        public Vector3 swingAxis { get; set; } = Vector3.up;
        public SoftJointLimit lowTwistLimit { get; set; } = new SoftJointLimit { limit = -20f };
        public SoftJointLimit highTwistLimit { get; set; } = new SoftJointLimit { limit = 70f };
        public SoftJointLimit swing1Limit { get; set; } = new SoftJointLimit { limit = 40f };
        public SoftJointLimit swing2Limit { get; set; } = new SoftJointLimit { limit = 40f };
    }
}
