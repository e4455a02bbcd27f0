/*
 * Runs a short three-shot camera sequence around a character charging a beam, then blends control
 * back to the normal camera. Begin attaches one instance per body, replacing any earlier one, and
 * installs a single static hook on the camera rig's SetCameraState. While enabled, an instance
 * sits in a shared list that the hook searches for the rig's target. Before release it hides the
 * HUD and overrides the camera fully. Release, called directly or automatically at fireAt or after
 * 9 s, restores the HUD and eases the override weight to zero over 0.35 s, after which Update
 * destroys the component.
 */
using System.Collections.Generic;
using R2API.Utils;
using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    public class GohanBeamCinematic : MonoBehaviour
    {
        /// <summary>
        /// Age in seconds at which the wide opening shot hands over to the closer second shot.
        /// </summary>
        private const float ShotTwoAt = 1.85f;
        /// <summary>
        /// Seconds over which the camera override blends out after Release. Shot also uses this
        /// value as the chest-to-palm interpolation factor for its third shot.
        /// </summary>
        private const float ReleaseTime = 0.35f;
        private const float Timeout = 9f;

        private CharacterBody body;
        private Transform head, hand;
        private Vector3 facing;
        private float started, fireAt, shotThreeAt, height;
        /// <summary>
        /// A releaseStarted of -1 means not yet released, and a lastSmoothTime of -1 means the aim
        /// point has not been smoothed yet.
        /// </summary>
        private float releaseStarted = -1f, hudAlpha = 1f, lastSmoothTime = -1f;
        private CanvasGroup hudGroup;
        private bool addedHudGroup;
        private Vector3 smoothAim;
        private bool hasSmoothAim;

        /// <summary>
        /// Holds the enabled instances, maintained by OnEnable and OnDisable. The static hook reads
        /// it for every rig.
        /// </summary>
        private static readonly List<GohanBeamCinematic> active = new List<GohanBeamCinematic>();
        private static bool hooked;
        public float Age => Time.time - started;

        public static GohanBeamCinematic Begin(CharacterBody body, Transform head, Transform hand, Vector3 aim, float specialBeamAt, float fireAt)
        {
            if (!body) return null;
            var previous = body.GetComponent<GohanBeamCinematic>();
            // Destroying immediately runs the old instance's OnDisable now, which takes it out of
            // the list and restores the HUD before the new one hides it again.
            if (previous) Object.DestroyImmediate(previous);
            var c = body.gameObject.AddComponent<GohanBeamCinematic>();
            c.body = body; c.head = head; c.hand = hand; c.started = Time.time; c.fireAt = fireAt;
            // The final, tightest shot begins 0.15 s before the given beam time.
            c.shotThreeAt = specialBeamAt - 0.15f;
            Vector3 face = aim; face.y = 0f;
            c.facing = face.sqrMagnitude > 0.001f ? face.normalized : Vector3.forward;
            // The hook is added once for the whole process, however many instances are created.
            if (!hooked) { hooked = true; On.RoR2.CameraRigController.SetCameraState += ApplyCinematic; }
            return c;
        }

        public void Release()
        {
            if (releaseStarted >= 0f) return;
            releaseStarted = Time.time; ShowHud();
        }

        private void OnEnable() => active.Add(this);
        private void OnDisable() { active.Remove(this); ShowHud(); }

        private void Update()
        {
            if (!body || (releaseStarted >= 0f && Time.time - releaseStarted >= ReleaseTime)) { Destroy(this); return; }
            // Timeout only matters when fireAt is later than 9 s.
            if (releaseStarted < 0f && (Age >= fireAt || Age > Timeout)) Release();
        }

        private static void ApplyCinematic(On.RoR2.CameraRigController.orig_SetCameraState orig, CameraRigController self, CameraState cameraState)
        {
            if (self)
                for (int i = active.Count - 1; i >= 0; i--)
                {
                    GohanBeamCinematic c = active[i];
                    if (!c || !c.body || self.target != c.body.gameObject) continue;
                    // A failure is logged and the unmodified state still reaches orig, so the
                    // camera keeps working.
                    try { c.Apply(self, ref cameraState); } catch (System.Exception e) { Log.Warning("[GohanSuperBeam] camera: " + e.Message); }
                    break;
                }
            orig(self, cameraState);
        }

        private void Apply(CameraRigController rig, ref CameraState state)
        {
            if (releaseStarted < 0f) HideHud(rig);
            Vector3 position; Quaternion rotation; float fov;
            Shot(out position, out rotation, out fov);
            // For example, 0.175 s after release the smoothed progress is 0.5, so the cinematic
            // pose and the normal pose are mixed equally.
            float weight = releaseStarted < 0f ? 1f : 1f - Smoother((Time.time - releaseStarted) / ReleaseTime);
            state.position = Vector3.Lerp(state.position, position, weight);
            state.rotation = Quaternion.Slerp(state.rotation, rotation, weight);
            state.fov = Mathf.Lerp(state.fov, fov, weight);
        }

        private static Vector3 Around(Vector3 forward, float degrees)
            => Quaternion.AngleAxis(degrees, Vector3.up) * forward;

        private void Shot(out Vector3 position, out Quaternion rotation, out float fov)
        {
            float a = Age, s = height;
            Vector3 foot = body.footPosition;
            Vector3 chest = head ? head.position : foot + Vector3.up * 1.6f;
            Vector3 palm = hand ? hand.position : chest;
            // Height only grows and never drops below 0.5, so animation dips do not shrink the
            // framing. Every distance below is a multiple of it.
            height = Mathf.Max(height, chest.y - foot.y, 0.5f);
            s = height;
            Vector3 pivot;
            if (a < ShotTwoAt)
            {
                float t = Smoother(a / ShotTwoAt);
                pivot = foot + Vector3.up * (0.68f * s);
                // Opening shot: the camera orbits from 38° to 18° off the facing and closes from
                // 5.2 to 4.4 heights. For example, at a height of 1.6 it starts about 8.3 units
                // out.
                position = pivot + Around(facing, Mathf.Lerp(38f, 18f, t)) * Mathf.Lerp(5.2f, 4.4f, t) * s - Vector3.up * (0.18f * s);
                fov = Mathf.Lerp(34f, 29f, t);
            }
            else if (a < shotThreeAt)
            {
                // The 0.1 floor prevents division by zero when the final shot begins at or before
                // ShotTwoAt.
                float t = Smoother((a - ShotTwoAt) / Mathf.Max(0.1f, shotThreeAt - ShotTwoAt));
                pivot = Vector3.Lerp(chest, palm, 0.25f) + facing * (0.04f * s);
                position = pivot + Around(facing, Mathf.Lerp(12f, 6f, t)) * (2.7f * s) - Vector3.up * (0.12f * s);
                fov = Mathf.Lerp(19f, 16f, t);
            }
            else
            {
                float t = Smoother((a - shotThreeAt) / Mathf.Max(0.1f, fireAt - shotThreeAt));
                pivot = Vector3.Lerp(chest, palm, ReleaseTime) + facing * (0.04f * s);
                position = pivot + Around(facing, Mathf.Lerp(-7f, -3f, t)) * (2.4f * s) - Vector3.up * (0.1f * s);
                fov = Mathf.Lerp(14f, 9.5f, t);
            }

            // Smoothing runs once per frame even if several rigs call in the same frame. The pivot
            // eases toward its target at a rate of 10 per second, and it snaps when the target is
            // 2 or more units away.
            if (lastSmoothTime != Time.time)
            {
                float dt = lastSmoothTime < 0f ? 0f : Time.time - lastSmoothTime;
                smoothAim = !hasSmoothAim || (pivot - smoothAim).sqrMagnitude >= 4f
                    ? pivot : Vector3.Lerp(smoothAim, pivot, 1f - Mathf.Exp(-10f * dt));
                hasSmoothAim = true;
                lastSmoothTime = Time.time;
            }
            pivot = smoothAim;

            // Casting down from above the camera, a span of 4 heights, keeps it at least 0.2
            // heights above any floor found.
            if (Physics.Raycast(position + Vector3.up * (2f * s), Vector3.down, out RaycastHit floor, 4f * s, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                position.y = Mathf.Max(position.y, floor.point.y + 0.2f * s);
            Vector3 delta = position - pivot;
            float length = delta.magnitude, fit = length;
            // If world geometry lies between pivot and camera, the camera is pulled in to just
            // before the hit, but never closer than 0.6 heights.
            if (length > 0.01f && Physics.SphereCast(pivot, 0.1f, delta / length, out RaycastHit wall, length, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                fit = Mathf.Max(0.6f * s, wall.distance - 0.1f);
            position = pivot + (length > 0.01f ? delta / length : facing) * fit;
            rotation = Quaternion.LookRotation(pivot - position, Vector3.up);
        }

        private void HideHud(CameraRigController rig)
        {
            // Runs only once per instance: a cached group means the HUD is already hidden.
            if (hudGroup || !rig || !rig.hud || !rig.hud.mainContainer) return;
            hudGroup = rig.hud.mainContainer.GetComponent<CanvasGroup>();
            // A group added here is remembered so ShowHud removes it instead of leaving an extra
            // component on the HUD.
            if (!hudGroup) { hudGroup = rig.hud.mainContainer.AddComponent<CanvasGroup>(); addedHudGroup = true; }
            hudAlpha = hudGroup.alpha; hudGroup.alpha = 0f;
        }

        private void ShowHud()
        {
            if (hudGroup)
            {
                if (addedHudGroup) Destroy(hudGroup); else hudGroup.alpha = hudAlpha;
            }
            hudGroup = null; addedHudGroup = false;
        }

        /// <summary>
        /// Clamped smootherstep, 6x⁵−15x⁴+10x³. It has zero slope at both ends and gives 0.5 at
        /// 0.5.
        /// </summary>
        private static float Smoother(float x)
        { x = Mathf.Clamp01(x); return x * x * x * (x * (x * 6f - 15f) + 10f); }
    }
}
