/*
 * Drives the intro cutscene camera. Begin adds the component to the body and installs a global
 * SetCameraState hook once. On each rig update the hook finds the most recently enabled instance
 * whose body is the rig's target, and Apply blends the pose from Shot over the rig's own state.
 * Timing throughout is Age relative to snapTime. Shot stores its last pose so OnGUI can project
 * the head onto the screen for the streak, and draws the flash over it. Release starts a blend
 * back over ReleaseTime, and Update removes the component when that ends, when the body is gone,
 * or after Timeout forces a release.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // The intro cutscene camera: overrides the camera rig's state while Gohan's body is its
    // target, draws the red streak line and the white flash over the screen, hides the HUD,
    // and on release eases back to the normal camera.
    public class GohanIntroCamera : MonoBehaviour
    {
        public const float SweepTime  = 3.3f;
        public const float PushTime   = 0.6f;
        /// <summary>
        /// The streak starts 0.7 s before the snap, sweeps across in LineSweep seconds, and is gone
        /// 0.03 s before the snap.
        /// </summary>
        public const float LineStart  = -0.7f;
        const float LineSweep = 0.12f;
        const float LineEnd   = -0.03f;
        /// <summary>
        /// The flash reaches full 0.22 s after the snap, holds until FlashHold, and fades out by
        /// FlashOut.
        /// </summary>
        public const float FlashFull  = 0.22f;
        public const float SwapAt     = 0.3f;
        const float FlashHold         = 0.6f;
        const float FlashOut          = 1.6f;
        /// <summary>
        /// The overhead shot lasts from the snap until 0.45 s after it; the wide shot follows.
        /// </summary>
        const float WideShotAt        = 0.45f;
        const float ReleaseTime       = 1.1f;
        /// <summary>
        /// Seconds after Begin at which Update releases the camera on its own.
        /// </summary>
        const float Timeout           = 8f;

        /// <summary>
        /// Instances are added here in OnEnable order; the hook scans from the end, so the newest
        /// match wins.
        /// </summary>
        static readonly List<GohanIntroCamera> active = new List<GohanIntroCamera>();
        /// <summary>
        /// Set the first time Begin runs; the hook then stays installed and passes the state
        /// through untouched when no instance matches.
        /// </summary>
        static bool hooked;
        static Texture2D white;

        CharacterBody body;
        Transform headBone;
        Vector3 facing;
        float started;
        float snapTime = 3.07f;
        /// <summary>
        /// A negative value means the camera has not been released; otherwise it holds the
        /// Time.time at release.
        /// </summary>
        float releaseStarted = -1f;
        /// <summary>
        /// Only ever grows, with a floor of 0.5; every offset and distance in Shot is a multiple of
        /// it.
        /// </summary>
        float height;
        Vector3 smoothHead;
        bool hasSmoothHead;
        float lastSmoothTime = -1f;
        CanvasGroup hudGroup;
        /// <summary>
        /// True when HideHud had to add the CanvasGroup itself, so ShowHud removes it instead of
        /// restoring an alpha.
        /// </summary>
        bool addedHudGroup;
        float hudAlpha = 1f;
        bool loggedShot;
        /// <summary>
        /// The last pose computed by Shot; OnGUI uses it to project the head onto the screen.
        /// </summary>
        bool shotValid;
        Vector3 shotPosition;
        Vector3 shotHead;
        Quaternion shotRotation;
        float shotFov;

        /// <summary>
        /// Measured in scaled time, so the whole timeline freezes while the game is paused.
        /// </summary>
        public float Age { get { return Time.time - started; } }

        public static GohanIntroCamera Begin(CharacterBody body, Transform headBone, float snapTime)
        {
            if (!body)
                return null;
            GohanIntroCamera old = body.GetComponent<GohanIntroCamera>();
            // DestroyImmediate runs the old instance's OnDisable right away, so it leaves active
            // and restores the HUD before the new one is added.
            if (old)
                DestroyImmediate(old);
            GohanIntroCamera cam = body.gameObject.AddComponent<GohanIntroCamera>();
            cam.body = body;
            cam.headBone = headBone;
            cam.started = Time.time;
            cam.snapTime = snapTime;
            Transform modelBase = body.modelLocator ? body.modelLocator.modelBaseTransform : null;
            // Uses the model's facing, falling back to the character direction and then the body
            // transform. It is flattened to horizontal, and a near-zero result becomes world
            // forward.
            Vector3 forward = modelBase ? modelBase.forward : body.characterDirection ? body.characterDirection.forward : body.transform.forward;
            forward.y = 0f;
            cam.facing = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
            if (!hooked)
            {
                hooked = true;
                On.RoR2.CameraRigController.SetCameraState += ApplyCinematic;
            }
            Log.Info("[GohanIntro] cinematic camera start (head bone " + (headBone ? headBone.name : "missing") + ")");
            return cam;
        }

        public void Release()
        {
            // Only the first call counts; the HUD comes back at once while the camera blends back
            // over ReleaseTime.
            if (releaseStarted < 0f)
            {
                releaseStarted = Time.time;
                ShowHud();
                Log.Info("[GohanIntro] camera release after " + Age.ToString("0.00") + "s");
            }
        }

        void OnEnable()
        {
            active.Add(this);
        }

        void OnDisable()
        {
            active.Remove(this);
            ShowHud();
        }

        // White flash around the snap: fades in, holds, then fades out.
        float FlashAlpha()
        {
            float t = Age - snapTime;
            if (t < 0f)
                return 0f;
            // For example, 0.11 s after the snap gives Smoother(0.5) = 0.5, and 1.1 s gives 1 −
            // Smoother(0.5) = 0.5.
            if (t < FlashFull)
                return Smoother(t / FlashFull);
            if (t < FlashHold)
                return 1f;
            if (t < FlashOut)
                return 1f - Smoother((t - FlashHold) / (FlashOut - FlashHold));
            return 0f;
        }

        void OnGUI()
        {
            // Draws only on repaint events, and nothing at all once release has begun.
            if (Event.current.type != EventType.Repaint || !body || releaseStarted >= 0f)
                return;
            if (!white)
            {
                white = new Texture2D(1, 1);
                white.SetPixel(0, 0, Color.white);
                white.Apply();
            }
            Color oldColor = GUI.color;
            int oldDepth = GUI.depth;
            // A lower GUI depth draws on top, so the overlay covers other OnGUI output; the color
            // and depth are restored afterwards.
            GUI.depth = -1000;
            DrawStreak();
            float flash = FlashAlpha();
            if (flash > 0.001f)
            {
                GUI.color = new Color(1f, 1f, 1f, flash);
                GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), white);
            }
            GUI.color = oldColor;
            GUI.depth = oldDepth;
        }

        // A red streak sweeping across the screen at head height, split around the head.
        void DrawStreak()
        {
            float t = Age - snapTime;
            if (t < LineStart || t >= LineEnd || !shotValid)
                return;
            float width = Screen.width;
            float screenHeight = Screen.height;
            // Puts the head into the last shot's camera space. A depth under 0.1 means the head is
            // behind or right at the lens, so nothing is drawn.
            Vector3 local = Quaternion.Inverse(shotRotation) * (shotHead - shotPosition);
            if (local.z < 0.1f)
                return;
            float tanHalf = Mathf.Tan(shotFov * 0.5f * Mathf.Deg2Rad);
            // Vertical perspective scale. For example, a 1080-pixel screen, z = 2 and tanHalf ≈
            // 0.0875 give about 3086 pixels per metre.
            float pixelsPerMeter = screenHeight * 0.5f / (local.z * tanHalf);
            float cx = width * 0.5f + local.x * pixelsPerMeter;
            // Screen y grows downward, hence the minus sign; the line sits 5% of the height above
            // the head.
            float cy = screenHeight * 0.5f - (local.y + 0.05f * height) * pixelsPerMeter;
            float gap = 0.095f * height * pixelsPerMeter;
            float sweep = Smoother(Mathf.Clamp01((t - LineStart) / LineSweep));
            // Full strength until 0.3 s before the snap, then falls to 0 exactly at LineEnd (−0.03
            // s).
            float fade = 1f - Smoother((t + 0.3f) / 0.27f);
            // The leading edge travels from just off the left side of the screen to just off the
            // right.
            float front = Mathf.Lerp(-0.05f * width, 1.05f * width, sweep);
            // Three stacked bands are drawn: a wide dim red, a narrower stronger red and a thin
            // bright core.
            Band(cx, cy, gap, front, screenHeight * 0.034f * fade, new Color(0.85f, 0.02f, 0.02f, 0.45f * fade));
            Band(cx, cy, gap, front, screenHeight * 0.016f * fade, new Color(1f, 0.08f, 0.05f, 0.9f * fade));
            Band(cx, cy, gap, front, screenHeight * 0.006f * fade, new Color(1f, 0.6f, 0.5f, fade));
        }

        void Band(float cx, float cy, float gap, float front, float thickness, Color color)
        {
            if (thickness < 0.5f || color.a <= 0.003f)
                return;
            GUI.color = color;
            float top = cy - thickness * 0.5f;
            // The left segment stops at the head gap, and the right segment only appears once the
            // front has passed it.
            float leftEnd = Mathf.Min(front, cx - gap);
            if (leftEnd > 0f)
                GUI.DrawTexture(new Rect(0f, top, leftEnd, thickness), white);
            float rightStart = cx + gap;
            if (front > rightStart)
                GUI.DrawTexture(new Rect(rightStart, top, front - rightStart, thickness), white);
        }

        void Update()
        {
            // Removes the component when the body is gone or the release blend has finished.
            if (!body || (releaseStarted >= 0f && Time.time - releaseStarted >= ReleaseTime))
            {
                Destroy(this);
                return;
            }
            if (releaseStarted < 0f && Age > Timeout)
                Release();
        }

        void HideHud(CameraRigController rig)
        {
            // Runs once per activation; the HUD's current alpha is saved so ShowHud can restore
            // it.
            if (hudGroup || !rig || !rig.hud || !rig.hud.mainContainer)
                return;
            hudGroup = rig.hud.mainContainer.GetComponent<CanvasGroup>();
            if (!hudGroup)
            {
                hudGroup = rig.hud.mainContainer.AddComponent<CanvasGroup>();
                addedHudGroup = true;
            }
            hudAlpha = hudGroup.alpha;
            hudGroup.alpha = 0f;
        }

        void ShowHud()
        {
            if (hudGroup)
            {
                if (addedHudGroup)
                    Destroy(hudGroup);
                else
                    hudGroup.alpha = hudAlpha;
            }
            hudGroup = null;
            addedHudGroup = false;
        }

        static float Smoother(float x)
        {
            x = Mathf.Clamp01(x);
            // 6x⁵ − 15x⁴ + 10x³ has zero slope and curvature at both ends, and Smoother(0.5) =
            // 0.5.
            return x * x * x * (x * (x * 6f - 15f) + 10f);
        }

        static void ApplyCinematic(On.RoR2.CameraRigController.orig_SetCameraState orig, CameraRigController self, CameraState cameraState)
        {
            if (self)
            {
                for (int i = active.Count - 1; i >= 0; i--)
                {
                    GohanIntroCamera cam = active[i];
                    // Only the instance whose body is this rig's target changes the state; other
                    // rigs pass straight through.
                    if (!cam || !cam.body || self.target != cam.body.gameObject)
                        continue;
                    try
                    {
                        cam.Apply(self, ref cameraState);
                    }
                    catch (Exception e)
                    {
                        Log.Warning("[GohanIntro] camera: " + e.Message);
                    }
                    break;
                }
            }
            orig(self, cameraState);
        }

        void Apply(CameraRigController rig, ref CameraState state)
        {
            if (releaseStarted < 0f)
                HideHud(rig);
            Vector3 position;
            Quaternion rotation;
            float fov;
            Shot(out position, out rotation, out fov);
            if (!loggedShot)
            {
                loggedShot = true;
                Log.Info("[GohanIntro] first cinematic frame, height " + height.ToString("0.00"));
            }
            float weight = 1f;
            if (releaseStarted >= 0f)
                weight = 1f - Smoother((Time.time - releaseStarted) / ReleaseTime);
            state.position = Vector3.Lerp(state.position, position, weight);
            state.rotation = Quaternion.Slerp(state.rotation, rotation, weight);
            state.fov = Mathf.Lerp(state.fov, fov, weight);
        }

        // Before the snap: a close shot in front of the smoothed head. Right after it: looking
        // down on the head from above. Then a wider shot in front of the body, narrowing.
        // The camera is kept above the ground and pulled in when a wall blocks the view.
        void Shot(out Vector3 position, out Quaternion rotation, out float fov)
        {
            float t = Age - snapTime;
            Vector3 foot = body.footPosition;
            // Without a head bone, the head is estimated at 1.8 times the core's height above the
            // feet, with a minimum of 0.5.
            Vector3 head = headBone ? headBone.position : foot + Vector3.up * Mathf.Max(0.5f, (body.corePosition.y - foot.y) * 1.8f);
            // Smoothing advances once per frame even if Shot runs several times in that frame. The
            // first sample snaps straight to the head.
            if (lastSmoothTime != Time.time)
            {
                float dt = lastSmoothTime < 0f ? 0f : Time.time - lastSmoothTime;
                // Exponential smoothing at rate 8: at 60 fps each frame moves about 12.5% of the
                // way.
                smoothHead = hasSmoothHead ? Vector3.Lerp(smoothHead, head, 1f - Mathf.Exp(-8f * dt)) : head;
                hasSmoothHead = true;
                lastSmoothTime = Time.time;
            }
            height = Mathf.Max(height, head.y - foot.y, 0.5f);
            float size = height;
            Vector3 focus;
            Vector3 desired;
            Vector3 up = Vector3.up;
            if (t < 0f)
            {
                focus = smoothHead + Vector3.up * (0.02f * size);
                // In front of the face, 2.6 heights out and a little below, with the FOV narrowing
                // from 12.5 to 9.5 up to the snap.
                desired = focus + facing * (2.6f * size) - Vector3.up * (0.2f * size);
                fov = Mathf.Lerp(12.5f, 9.5f, Smoother(Age / Mathf.Max(0.5f, snapTime)));
            }
            else if (t < WideShotAt)
            {
                focus = head;
                desired = focus + Vector3.up * (2.6f * size) - facing * (0.45f * size);
                // The camera looks almost straight down, so world up is unusable; -facing becomes
                // screen-up.
                up = -facing;
                fov = 13f;
            }
            else
            {
                focus = foot + Vector3.up * (0.62f * size);
                desired = focus + facing * (4.2f * size) + Vector3.up * (0.12f * size);
                // Looking back at the body from 4.2 heights in front, with the FOV easing from 24
                // to 20 over 3 s.
                fov = Mathf.Lerp(24f, 20f, Smoother((t - WideShotAt) / 3f));
            }
            RaycastHit ground;
            // Casts down from 2 heights above the camera spot and keeps the camera at least 0.2
            // heights above any ground hit.
            if (Physics.Raycast(desired + Vector3.up * (2f * size), Vector3.down, out ground, 4f * size, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                desired.y = Mathf.Max(desired.y, ground.point.y + 0.2f * size);
            Vector3 offset = desired - focus;
            float distance = offset.magnitude;
            float reach = distance;
            RaycastHit wall;
            if (distance > 0.01f && Physics.SphereCast(focus, 0.1f, offset / distance, out wall, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                reach = Mathf.Max(0.6f * size, wall.distance - 0.1f);
            position = focus + (distance > 0.01f ? offset / distance : facing) * reach;
            rotation = Quaternion.LookRotation(focus - position, up);
            // Stored for OnGUI, which draws from the last pose computed here.
            shotValid = true;
            shotPosition = position;
            shotRotation = rotation;
            shotFov = fov;
            shotHead = head;
        }
    }
}
