/*
 * Turns a dead character's animated skeleton into a physics ragdoll. Each frame LateUpdate keeps a
 * smoothed velocity of this object and watches the model's body. Once the body is dead for 0.02
 * seconds of summed frame time, Begin runs a single time. Begin maps bones by name, turns off the
 * animator and the pose-writing components, and describes each limb segment as a Part with radius,
 * mass, parent and joint limits. Build then gives each Part a rigidbody, a collider and a joint to
 * its parent, using one physics material cached statically, and every Part is launched with the
 * same velocity.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // bone capsules + character joints on the skeleton, built once the body has died
    public class GohanRagdoll : MonoBehaviour
    {
        private CharacterModel model;
        private Animator animator;
        private Vector3 lastPosition;
        /// <summary>
        /// Smoothed world velocity of this object, used as the launch push only when the body has
        /// no character motor.
        /// </summary>
        private Vector3 velocity;
        private bool ragdolled;
        /// <summary>
        /// Once a body has been seen, losing it later counts as death, so a body that is gone still
        /// triggers the ragdoll.
        /// </summary>
        private bool seenBody;
        private float deadTime;

        private static PhysicMaterial cachedMaterial;
        /// <summary>
        /// Set before the lookup, so a lookup that fails or finds nothing is not retried;
        /// cachedMaterial then stays null and the colliders get no material.
        /// </summary>
        private static bool materialLooked;

        private void Awake()
        {
            model = GetComponent<CharacterModel>();
            animator = GetComponent<Animator>();
            lastPosition = transform.position;
        }

        private void LateUpdate()
        {
            if (ragdolled) return;

            // The floor keeps a zero frame time from dividing by zero below.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            // Exponential smoothing: at 60 fps dt is about 0.0167, so the new frame velocity gets
            // a weight of about 0.167. At dt of 0.1 or more the weight clamps to 1 and the raw
            // value replaces the old one.
            velocity = Vector3.Lerp(velocity, (transform.position - lastPosition) / dt, Mathf.Clamp01(dt * 10f));
            lastPosition = transform.position;

            CharacterBody body = model ? model.body : null;
            if (body) seenBody = true;

            // With no body, the result is just whether one was seen before.
            bool dead = body ? (body.healthComponent && !body.healthComponent.alive) : seenBody;
            if (!dead) return;

            deadTime += Time.deltaTime;
            if (deadTime >= 0.02f) Begin();
        }

        public void Begin()
        {
            if (ragdolled) return;
            // Set before the skeleton checks, so a missing skeleton leaves the component idle
            // instead of retrying every frame.
            ragdolled = true;

            Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
            // Includes inactive children; when names repeat, the first transform found keeps the
            // name.
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (!bones.ContainsKey(t.name)) bones[t.name] = t;
            Transform Get(string name) => bones.TryGetValue(name, out Transform t) ? t : null;

            Transform waist = Get("WAIST");
            Transform torso = Get("SPINE2") ?? Get("SPINE1");
            if (!waist || !torso)
            {
                Debug.LogWarning("[GohanRagdoll] skeleton not found, no ragdoll");
                return;
            }

            // stop everything that writes the skeleton, then hang the bones
            if (animator) animator.enabled = false;
            // These components would keep overwriting bone transforms and fight the physics, so
            // they are switched off before any rigidbody is added.
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                if (mb is GohanProceduralMotion || mb is GohanPoseGuard || mb is GohanPoseGuardLate
                    || mb is GohanAnimationDriver || mb is AimAnimator)
                    mb.enabled = false;

            // Parents are added before their children and Build runs in list order, so a parent's
            // rigidbody exists when its child's joint is made. Build skips the joint if the parent
            // has no body.
            List<Part> parts = new List<Part>();
            Part pelvis = Add(parts, waist, torso, 0.16f, 3f, null, 15f, 20f);
            // The chest capsule ends at the neck, or at the head if there is no neck bone.
            Part chest = Add(parts, torso, Get("NECK") ? Get("NECK") : Get("HEAD"), 0.17f, 3f, pelvis, 20f, 30f);
            // With no end bone the head becomes a sphere.
            if (Get("HEAD")) Add(parts, Get("HEAD"), null, 0.13f, 1f, chest, 30f, 40f);

            foreach (string side in new[] { "L", "R" })
            {
                Transform shoulder = Get("SHOULDER_" + side), elbow = Get("ELBOW_" + side), wrist = Get("WRIST_" + side);
                if (shoulder && elbow)
                {
                    Part arm = Add(parts, shoulder, elbow, 0.06f, 1.4f, chest, 30f, 70f);
                    if (wrist) Add(parts, elbow, wrist, 0.05f, 1f, arm, 10f, 70f);
                }
                // A side with no knee found gets no leg parts at all.
                Transform thigh = Get("THIGH_" + side), toe = Get("TOE1_" + side), knee = Knee(thigh, toe);
                if (thigh && knee)
                {
                    Part leg = Add(parts, thigh, knee, 0.08f, 2f, pelvis, 15f, 50f);
                    if (toe) Add(parts, knee, toe, 0.065f, 1.5f, leg, 10f, 70f);
                }
            }

            PhysicMaterial material = RagdollMaterial();
            foreach (Part p in parts) Build(p, material);

            Vector3 push = velocity;
            CharacterBody body = model ? model.body : null;
            // The motor's velocity takes priority over the smoothed transform velocity.
            if (body && body.characterMotor) push = body.characterMotor.velocity;
            // The push is capped at 40 units per second, so a large velocity at death does not
            // fling the parts.
            push = Vector3.ClampMagnitude(push, 40f);
            foreach (Part p in parts)
            {
                p.body.velocity = push;
                // A small random spin of up to 2 radians per second keeps every part from falling
                // identically.
                p.body.angularVelocity = UnityEngine.Random.insideUnitSphere * 2f;
            }
        }

        private static Part Add(List<Part> parts, Transform bone, Transform end, float radius, float mass, Part parent, float twist, float swing)
        {
            Part p = new Part { bone = bone, end = end, radius = radius, mass = mass, parent = parent, twist = twist, swing = swing };
            parts.Add(p);
            return p;
        }

        // the knee is the bone between toe and thigh whose distance from the thigh is closest to half the thigh-to-toe distance
        private static Transform Knee(Transform thigh, Transform toe)
        {
            if (!thigh || !toe) return null;
            // The knee target is half the thigh-to-toe distance. With 0.9 between them the target
            // is 0.45, so a bone 0.44 from the thigh (error 0.01) beats one at 0.6 (error 0.15).
            float shin = Vector3.Distance(thigh.position, toe.position) * 0.5f;
            Transform best = null;
            float bestError = float.MaxValue;
            for (Transform t = toe.parent; t && t != thigh; t = t.parent)
            {
                float error = Mathf.Abs(Vector3.Distance(thigh.position, t.position) - shin);
                if (error < bestError) { bestError = error; best = t; }
            }
            return best;
        }

        // borrow the physics material of the Commando ragdoll, looked up once
        private static PhysicMaterial RagdollMaterial()
        {
            if (materialLooked) return cachedMaterial;
            materialLooked = true;
            try
            {
                // Loads the Commando body prefab by resource path and takes the first shared
                // material found on a collider among its ragdoll bones.
                GameObject sample = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
                RagdollController ctrl = sample ? sample.GetComponentInChildren<RagdollController>() : null;
                if (ctrl && ctrl.bones != null)
                    foreach (Transform t in ctrl.bones)
                    {
                        Collider c = t ? t.GetComponent<Collider>() : null;
                        if (c && c.sharedMaterial) { cachedMaterial = c.sharedMaterial; break; }
                    }
            }
            catch (System.Exception e) { Debug.LogWarning("[GohanRagdoll] no ragdoll material: " + e.Message); }
            return cachedMaterial;
        }

        private static void Build(Part p, PhysicMaterial material)
        {
            Transform t = p.bone;
            t.gameObject.layer = LayerIndex.ragdoll.intVal;
            // Collider sizes are in the bone's local space, so world sizes are divided by the x
            // scale only. A radius of 0.16 at a scale of 0.01 becomes 16 locally.
            float scale = Mathf.Max(Mathf.Abs(t.lossyScale.x), 0.0001f);

            Rigidbody body = t.gameObject.AddComponent<Rigidbody>();
            body.mass = p.mass;
            body.drag = 0.05f;
            body.angularDrag = 0.6f;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            p.body = body;

            // the bone axis: the capsule's, x for a sphere
            int axis = 0;
            if (p.end)
            {
                // collider along the dominant local axis, from the bone origin to its end bone
                Vector3 local = t.InverseTransformPoint(p.end.position);
                // Picks the local component with the largest magnitude, and ties keep the earlier
                // axis. A local end of (0.02, -0.3, 0.1) picks y.
                if (Mathf.Abs(local.y) > Mathf.Abs(local[axis])) axis = 1;
                if (Mathf.Abs(local.z) > Mathf.Abs(local[axis])) axis = 2;
                CapsuleCollider cap = t.gameObject.AddComponent<CapsuleCollider>();
                cap.direction = axis;
                float r = p.radius / scale;
                cap.radius = r;
                // The height adds both end caps, so the capsule's cylinder spans from the bone
                // origin to the end bone. The center keeps the sign, so it sits on the end bone's
                // side.
                cap.height = Mathf.Abs(local[axis]) + r * 2f;
                Vector3 c = Vector3.zero;
                c[axis] = local[axis] * 0.5f;
                cap.center = c;
                cap.sharedMaterial = material;
            }
            else
            {
                // no end bone: a sphere
                SphereCollider s = t.gameObject.AddComponent<SphereCollider>();
                s.radius = p.radius / scale;
                // Offsets the sphere half a radius toward world up as the bone is oriented at
                // build time, converted to a local direction.
                s.center = t.InverseTransformDirection(Vector3.up) * (p.radius * 0.5f / scale);
                s.sharedMaterial = material;
            }

            if (p.parent != null && p.parent.body)
            {
                CharacterJoint joint = t.gameObject.AddComponent<CharacterJoint>();
                joint.connectedBody = p.parent.body;
                joint.enableProjection = true;
                joint.enablePreprocessing = false;
                // twist limits the turn about the bone axis, swing limits the bend either way
                Vector3 twistAxis = Vector3.zero, swingAxis = Vector3.zero;
                twistAxis[axis] = 1f;
                // The swing axis is the next axis in turn, so a capsule along y swings about z,
                // and a capsule along z swings about x.
                swingAxis[(axis + 1) % 3] = 1f;
                joint.axis = twistAxis;
                joint.swingAxis = swingAxis;
                // Limits are in degrees: twist is symmetric at plus or minus twist, and both swing
                // limits share the same value.
                joint.lowTwistLimit = new SoftJointLimit { limit = -p.twist };
                joint.highTwistLimit = new SoftJointLimit { limit = p.twist };
                joint.swing1Limit = new SoftJointLimit { limit = p.swing };
                joint.swing2Limit = new SoftJointLimit { limit = p.swing };
            }
        }

        /// <summary>
        /// Describes one ragdoll segment; Build fills in body, and children read it through parent.
        /// </summary>
        private class Part
        {
            public Transform bone;
            public Transform end;
            public float radius;
            public float mass;
            public Part parent;
            public float twist;
            public float swing;
            public Rigidbody body;
        }
    }
}
