using System.Collections.Generic;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // drives the rig's roll/twist helper bones from the limbs. swing-and-twist on the captured local
    // rotation: a helper gets a slice of its driver's swing, or a slice of its driver's twist about a
    // limb segment. the helper keeps its bind offset for everything else.
    //
    // runs late (order 20000) so the limbs already carry this frame's pose.
    [DefaultExecutionOrder(20000)]
    public class GohanRollBones : MonoBehaviour
    {
        private enum Mode { Swing, Twist }

        private readonly List<Helper> helpers = new List<Helper>();
        private Dictionary<string, Transform> bones;

        private void Awake()
        {
            // bind and driverBind are read here, so the rig must be in its rest pose at Awake. a
            // missing bone or a wrong hierarchy silently drops that helper.
            bones = new Dictionary<string, Transform>();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (!bones.ContainsKey(t.name)) bones[t.name] = t;

            foreach (string side in new[] { "L", "R" })
            {
                // the shoulder: the clavicle roll follows half of the shoulder's swing.
                Swing("CLAVICLEROLL_" + side, "SHOULDER_" + side, 0.5f);

                // the arm: the shoulder helpers take the UPPER ARM's twist (about the
                // shoulder->elbow direction), the elbow helpers take the FOREARM's
                // (about the elbow->wrist direction).
                TwistOfSelf("SHOULDERROLL_" + side, "SHOULDER_" + side, "ELBOW_" + side, -0.85f);
                TwistOfSelf("SHOULDER_TWIST_" + side, "SHOULDER_" + side, "ELBOW_" + side, -0.45f);
                TwistOfSelf("SHOULDER_TWIST_" + side + "W", "SHOULDER_" + side, "ELBOW_" + side, -0.45f);
                TwistOfChild("ELBOWROLL_" + side, "WRIST_" + side, 0.5f);
                TwistOfChild("ELBOWROLL_" + side + "W", "WRIST_" + side, 0.5f);

                // the shin: the ankle helpers take the foot's twist about its own segment.
                TwistOfChild("CLANKROLL_" + side, "TOE1_" + side, 0.5f);
                TwistOfChild("CLANKROLL_" + side + "W", "TOE1_" + side, 0.5f);
            }
        }

        private Transform Find(string name) => bones.TryGetValue(name, out Transform t) ? t : null;

        private void Swing(string helperName, string driverName, float weight)
        {
            Transform bone = Find(helperName), driver = Find(driverName);
            // the helper must be a sibling of its driver, so the driver's change in parent space
            // applies to it unchanged.
            if (!bone || !driver || bone.parent != driver.parent) return;
            helpers.Add(new Helper { bone = bone, bind = bone.localRotation, driver = driver, driverBind = driver.localRotation, weight = weight, mode = Mode.Swing });
        }

        private void TwistOfSelf(string helperName, string limbName, string childName, float weight)
        {
            Transform bone = Find(helperName), limb = Find(limbName), child = Find(childName);
            // the helper is a child of the limb and already inherits the limb's full twist; a
            // negative weight takes some back, e.g. -0.85 leaves about 15%.
            if (!bone || !limb || !child || bone.parent != limb || child.localPosition.sqrMagnitude < 1e-6f) return;
            Vector3 axis = child.localPosition.normalized;  // the limb's own segment: twist of the limb is its twist about this
            // axis is turned into the limb's parent space, where the delta is measured; localAxis
            // stays in the limb's space, which is the helper's parent.
            helpers.Add(new Helper { bone = bone, bind = bone.localRotation, driver = limb, driverBind = limb.localRotation, axis = limb.localRotation * axis, localAxis = axis, weight = weight, mode = Mode.Twist });
        }

        private void TwistOfChild(string helperName, string childName, float weight)
        {
            Transform bone = Find(helperName), child = Find(childName);
            // a child at its parent's origin has no segment direction.
            if (!bone || !child || bone.parent != child.parent || child.localPosition.sqrMagnitude < 1e-6f) return;
            Vector3 axis = child.localPosition.normalized;  // the child's segment: twist of the child is its turn about this
            helpers.Add(new Helper { bone = bone, bind = bone.localRotation, driver = child, driverBind = child.localRotation, axis = axis, localAxis = axis, weight = weight, mode = Mode.Twist });
        }

        // signed rotation of q about the unit axis, in degrees (the twist part of a quaternion)
        private static float TwistAngle(Quaternion q, Vector3 axis)
        {
            // q and -q are the same rotation; taking w >= 0 keeps the angle within ±180. e.g. 90°
            // about the axis gives s = w ≈ 0.707, atan2 45°, doubled to 90°. axis must be unit
            // length.
            if (q.w < 0f) { q.x = -q.x; q.y = -q.y; q.z = -q.z; q.w = -q.w; }
            float s = q.x * axis.x + q.y * axis.y + q.z * axis.z;
            float deg = 2f * Mathf.Atan2(s, q.w) * Mathf.Rad2Deg;
            return Mathf.DeltaAngle(0f, deg);
        }

        private void LateUpdate()
        {
            for (int i = 0; i < helpers.Count; i++)
            {
                Helper h = helpers[i];
                if (!h.bone || !h.driver) continue;
                // the driver's rotation since bind, in its parent's space.
                Quaternion delta = h.driver.localRotation * Quaternion.Inverse(h.driverBind);
                if (h.mode == Mode.Swing)
                    h.bone.localRotation = Quaternion.Slerp(Quaternion.identity, delta, h.weight) * h.bind;
                else
                {
                    // clamp so a bone doesn't twirl when the limb is in full torsion
                    float t = Mathf.Clamp(TwistAngle(delta, h.axis), -170f, 170f);
                    h.bone.localRotation = Quaternion.AngleAxis(t * h.weight, h.localAxis) * h.bind;
                }
            }
        }

        private class Helper
        {
            public Transform bone;
            public Quaternion bind;     // captured local rotation at Awake
            public Transform driver;    // the bone whose motion is being shared out
            public Quaternion driverBind;
            public Vector3 axis;        // twist of the driver's rotation since bind is measured about this axis
            public Vector3 localAxis;   // the same direction in the helper's parent's space, for the output
            public float weight;
            public Mode mode;
        }
    }
}
