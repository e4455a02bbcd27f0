using System.Collections.Generic;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components {
    // Keeps the character's bones from drifting when nothing is really driving them.
    //
    // GohanPoseGuardLate records every bone at the very end of LateUpdate. This script
    // runs its LateUpdate first and compares the probe bone against that record. If the
    // probe bone has not changed for QuietLimit frames, or the Animator is disabled,
    // every bone still holding its recorded value is put back to the snapshot pose. If
    // the probe bone has changed, the new pose is adopted as the snapshot.
    [DefaultExecutionOrder(-30000)]
    public class GohanPoseGuard : MonoBehaviour {
        Transform[] bones;
        Quaternion[] baseRot;
        Quaternion[] writtenRot;
        Vector3[] basePos;
        Vector3[] writtenPos;
        bool recorded;
        Animator animator;

        // The bone that decides whether the pose is being written - normally WAIST.
        // Found by name inside Awake's own Transform[] so probeIndex always names the
        // same slot record/restore use; falls back to the first bone.
        Transform probe;
        int probeIndex = -1;
        // Diagnostics are only logged until this time.
        float diagUntil = -1f;

        // How many frames the probe bone has to hold still before the guard pins the pose.
        const int QuietLimit = 4;
        int quietFrames = 0;

        int diagFrames;
        int diagQuiet;
        int diagGuarded;
        float diagNext;

        void Awake() {
            // The set removes bones shared by several renderers, and inactive renderers are
            // included. The root is excluded so that moving the whole model is never restored.
            HashSet<Transform> set = new HashSet<Transform>();
            foreach (SkinnedMeshRenderer smr in GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
                if (!smr || smr.bones == null) continue;
                foreach (Transform bone in smr.bones) {
                    if (bone && bone != transform) set.Add(bone);
                }
            }

            // Record each bone in local space, so moving or turning the whole model
            // does not look like a write to a bone.
            bones = new Transform[set.Count];
            // The set's order fixes each bone's slot once, and every per-bone array uses that
            // slot.
            set.CopyTo(bones);
            int count = bones.Length;
            baseRot = new Quaternion[count];
            writtenRot = new Quaternion[count];
            basePos = new Vector3[count];
            writtenPos = new Vector3[count];
            animator = GetComponent<Animator>();

            // Prefer WAIST, else the first bone.
            for (int i = 0; i < bones.Length; i++) {
                // The name match is case-sensitive and the first match wins.
                if (bones[i].name == "WAIST") { probe = bones[i]; probeIndex = i; break; }
            }
            if (!probe && bones.Length > 0) { probe = bones[0]; probeIndex = 0; }

            // Records after every other LateUpdate writer; see GohanPoseGuardLate.
            if (!GetComponent<GohanPoseGuardLate>()) gameObject.AddComponent<GohanPoseGuardLate>();
        }

        void Start() {
            // Unscaled time keeps the 12-second window and the 3-second interval the same under
            // any timeScale or pause.
            diagUntil = Time.unscaledTime + 12f;
            diagNext = Time.unscaledTime + 3f;
            if (animator) Debug.Log("[GohanPoseGuard] animator updateMode=" + animator.updateMode
                + " culling=" + animator.cullingMode);
        }
        // Exact float comparison on purpose, so a slow change must still be seen.
        static bool Same(Quaternion a, Quaternion b) {
            // A rotation rewritten as its negated quaternion is the same orientation but still
            // counts as a change here.
            return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;
        }

        void LateUpdate() {
            // This branch runs on the first frame and after every re-enable: the current pose
            // becomes the rest pose, and GohanPoseGuardLate sets recorded at the end of the frame.
            // With no bones, probeIndex stays -1 and this runs every frame over an empty array.
            if (!recorded || probeIndex < 0) {
                Snapshot();
                return;
            }

            // True when the probe bone differs from what was recorded at the end of the
            // last frame.
            bool probeConsistent = !Same(probe.localRotation, writtenRot[probeIndex])
                || probe.localPosition != writtenPos[probeIndex];

            // A disabled Animator writes nothing at all, so the pose is pinned right away.
            bool animatorStopped = animator != null && !animator.enabled;

            bool everyBoneConsistent = probeConsistent && !animatorStopped;
            // Any frame where the probe is unchanged, or the Animator is disabled, counts toward
            // the limit; a change with a running Animator resets it. With QuietLimit 4, four
            // unchanged frames in a row pin the pose on the fourth.
            quietFrames = everyBoneConsistent ? 0 : quietFrames + 1;
            bool quiet = animatorStopped || quietFrames >= QuietLimit;

            if (quiet) {
                // Pin every frame, checked per bone: only bones still holding the
                // recorded value are put back.
                for (int i = 0; i < bones.Length; i++) {
                    Transform b = bones[i];
                    if (!b) continue;
                    // Restoring only bones that still hold last frame's recorded value leaves
                    // alone any bone another script wrote this frame, so a partial write is never
                    // overwritten.
                    if (Same(b.localRotation, writtenRot[i]) && b.localPosition == writtenPos[i]) {
                        b.localRotation = baseRot[i];
                        b.localPosition = basePos[i];
                    }
                }
            } else if (probeConsistent) {
                // A new pose - adopt it whole.
                Snapshot();
            }

            // All diagnostic logging is limited to the first seconds after Start.
            if (Time.unscaledTime < diagUntil) {
            // Logged every three seconds.
            diagFrames++;
            // Counts frames where the probe held still, even when the Animator is running.
            if (!probeConsistent) diagQuiet++;
            if (quiet) diagGuarded++;
            if (Time.unscaledTime >= diagNext) {
                // Stays empty without an Animator, but the frame counts are still logged.
                string controllerState = "";
                if (animator) {
                    controllerState = " enabled=" + animator.enabled
                        + " active=" + animator.isActiveAndEnabled
                        + " speed=" + animator.speed
                        + " init=" + animator.isInitialized
                        + " ctrl=" + (animator.runtimeAnimatorController ? animator.runtimeAnimatorController.name : "none")
                        + " avatar=" + (animator.avatar ? animator.avatar.name : "none")
                        + " culling=" + animator.cullingMode
                        + " mode=" + animator.updateMode;
                    // Every layer's weight, state and time.
                    for (int l = 0; l < animator.layerCount; l++) {
                        AnimatorStateInfo li = animator.GetCurrentAnimatorStateInfo(l);
                        controllerState += " | L" + l + " " + animator.GetLayerName(l)
                            + " w=" + animator.GetLayerWeight(l).ToString("0.00")
                            + " state=" + li.shortNameHash
                            + " t=" + li.normalizedTime.ToString("0.00")
                            + " clips=" + animator.GetCurrentAnimatorClipInfoCount(l);
                    }
                    controllerState += " | waist=" + (probe ? probe.localEulerAngles.ToString() : "-")
                        + " time=" + Time.timeScale;
                    // Every float and bool animator parameter.
                    controllerState += " | params:";
                    foreach (AnimatorControllerParameter p in animator.parameters) {
                        if (p.type == AnimatorControllerParameterType.Float)
                            controllerState += " " + p.name + "=" + animator.GetFloat(p.nameHash).ToString("0.00");
                        else if (p.type == AnimatorControllerParameterType.Bool)
                            controllerState += " " + p.name + "=" + animator.GetBool(p.nameHash);
                    }
                    // Motor velocity and grounded state of the body.
                    var diagBody = GetComponent<RoR2.CharacterModel>();
                    // The body can be missing, in which case the motor is not logged.
                    var diagMotor = (diagBody && diagBody.body) ? diagBody.body.characterMotor : null;
                    if (diagMotor) controllerState += " | motorVel=" + diagMotor.velocity.ToString("0.0")
                        + " grounded=" + diagMotor.isGrounded;
                }
                Debug.Log("[GohanPoseGuard] frames=" + diagFrames + " animator quiet=" + diagQuiet
                    + " guarded=" + diagGuarded + controllerState);
                // The counters cover one three-second interval each.
                diagFrames = diagQuiet = diagGuarded = 0;
                diagNext = Time.unscaledTime + 3f;
            }
            }
        }

        void Snapshot() {
            for (int i = 0; i < bones.Length; i++) {
                Transform b = bones[i];
                if (!b) continue;
                baseRot[i] = b.localRotation;
                basePos[i] = b.localPosition;
            }
        }

        // Called by GohanPoseGuardLate once every other LateUpdate writer has finished, so
        // the next frame's check compares against what was actually written.
        public void Record() {
            // A destroyed bone keeps its old record, and Snapshot keeps its old rest pose; the
            // restore loop skips it.
            for (int i = 0; i < bones.Length; i++) {
                Transform b = bones[i];
                if (!b) continue;
                writtenRot[i] = b.localRotation;
                writtenPos[i] = b.localPosition;
            }
            recorded = true;
        }

        void OnDisable() {
            // First frame back always records, so a re-enable never pins a stale pose.
            recorded = false;
            // After re-enabling, the pose is pinned only after a fresh run of quiet frames.
            quietFrames = 0;
        }
    }

    // Runs at the very end of LateUpdate, after every other component has written
    // its pose, and hands the result to GohanPoseGuard so the next frame's check
    // compares against the pose that actually holds.
    [DefaultExecutionOrder(30000)]
    public class GohanPoseGuardLate : MonoBehaviour {
        GohanPoseGuard guard;

        void Awake() {
            guard = GetComponent<GohanPoseGuard>();
        }

        void LateUpdate() {
            // A disabled guard records nothing; its OnDisable clears recorded, so the next enabled
            // frame snapshots before any comparison.
            if (guard && guard.enabled) guard.Record();
        }
    }
}
