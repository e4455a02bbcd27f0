using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // Records the head pose that strays furthest from the first sampled pose during a watch window, holds it,
    // then eases it back out over the release time.
    [DefaultExecutionOrder(32100)]
    public class GohanHeadHold : MonoBehaviour
    {
        Transform chest;
        Transform neck;
        Transform head;
        Quaternion reference;
        Quaternion bestNeck, bestHead;
        float bestAngle = -1f;
        float started;
        float watchUntil;
        float holdUntil;
        float releaseTime;
        bool haveReference;

        public static GohanHeadHold Begin(Transform model, float watch, float hold, float release)
        {
            if (!model) return null;
            Transform spine3 = null, neck = null, head = null;
            foreach (Transform bone in model.GetComponentsInChildren<Transform>(true))
            {
                if (bone.name == "SPINE3") spine3 = bone;
                else if (bone.name == "NECK") neck = bone;
                else if (bone.name == "HEAD") head = bone;
            }
            if (!spine3 || !neck || !head)
            {
                Log.Warning("[GohanIntro] head hold: bones not found");
                return null;
            }
            // Any earlier hold on the model is removed so that only one drives the bones.
            foreach (GohanHeadHold old in model.GetComponents<GohanHeadHold>()) Destroy(old);
            GohanHeadHold hold_ = model.gameObject.AddComponent<GohanHeadHold>();
            hold_.chest = spine3;
            hold_.neck = neck;
            hold_.head = head;
            hold_.started = Time.time;
            hold_.watchUntil = Time.time + watch;
            // Holding never ends before watching does: watch 0.5 with hold 0.3 holds until 0.5.
            hold_.holdUntil = Time.time + Mathf.Max(hold, watch);
            // Floored so the ease-out below never divides by zero.
            hold_.releaseTime = Mathf.Max(release, 0.05f);
            return hold_;
        }

        /// <summary>
        /// LateUpdate runs after the Animator has posed the bones, so writes here override this
        /// frame's animation. The high execution order puts it after lower-ordered LateUpdate
        /// scripts.
        /// </summary>
        void LateUpdate()
        {
            if (!chest || !neck || !head) { Destroy(this); return; }
            // Measured against the chest, so turning the whole body does not count as head motion.
            Quaternion current = Quaternion.Inverse(chest.rotation) * head.rotation;
            if (!haveReference)
            {
                // the first sampled head pose, relative to the chest, is the reference
                reference = current;
                haveReference = true;
            }
            float now = Time.time;
            if (now < watchUntil)
            {
                // keep the pose that strays furthest from the reference
                float angle = Quaternion.Angle(reference, current);
                // A new extreme is recorded and left as animated. Other watch frames get the best
                // pose.
                if (angle >= bestAngle)
                {
                    bestAngle = angle;
                    bestNeck = neck.localRotation;
                    bestHead = head.localRotation;
                    return;
                }
            }
            // Only reached with no sample, when the watch window had already ended.
            if (bestAngle < 0f) return;
            // full weight while holding, then eased out over the release time
            float w = now < holdUntil ? 1f : 1f - Mathf.SmoothStep(0f, 1f, (now - holdUntil) / releaseTime);
            if (w <= 0f)
            {
                Destroy(this);
                return;
            }
            neck.localRotation = Quaternion.Slerp(neck.localRotation, bestNeck, w);
            head.localRotation = Quaternion.Slerp(head.localRotation, bestHead, w);
        }
    }
}
