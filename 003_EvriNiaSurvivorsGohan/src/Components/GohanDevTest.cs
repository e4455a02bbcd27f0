/*
 * Polls a text file in the BepInEx config folder every half second of unscaled time and, when its
 * last write time changes, rereads every line as a command: the lasting toggles are reset to their
 * defaults and then set again from the lines present. Update does the polling, parsing and
 * one-shot actions, and Apply pushes god mode and enemy suppression on the server at every poll.
 * FixedUpdate writes move input, LateUpdate turns the model, a per-instance camera pre-cull
 * callback forces zoom, and a single static hook on the camera rig's SetCameraState places a head
 * camera. Instances sit in a static list so that one hook can find the instance whose body a rig
 * is targeting. One-shot commands such as intro, flip, kick effects or freeze run while parsing,
 * so they fire again only when the file is saved again.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EntityStates;
using EvriNia.Survivors.Gohan.SkillStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.Components
{
    /// <summary>
    /// Dev test rig for in-game animation review.
    /// Polls config/gohan_test.txt about twice a second, so you edit commands and watch the result without restarting.
    /// Commands (anything unknown is ignored):
    ///   god            toggle invulnerability
    ///   noenemies      kill and stop spawning enemies
    ///   zoom [fov]     force the camera in (optional target field of view, default 14)
    ///   run stop|forward|back|left|right|circle   walk in a direction around where you aim
    ///   speed 1.5      move the whole game at this time scale (0.05 to 2), 1 is back to normal
    ///   intro          play the awakening animation from the top
    ///   flip           play the side flip from the top
    ///   face           turn the model around by 180 degrees
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class GohanDevTest : MonoBehaviour
    {
        /// <summary>
        /// Built anew on each read. The folder holding it is also where hairdump writes its output.
        /// </summary>
        private static string FilePath => Path.Combine(BepInEx.Paths.ConfigPath, "gohan_test.txt");

        private CharacterBody body;
        /// <summary>
        /// Starts at the default DateTime, so the first poll that finds the file always parses it.
        /// </summary>
        private System.DateTime lastWrite;
        /// <summary>
        /// Compared against unscaled time, so the half-second poll keeps its pace even at the 0.05
        /// minimum time scale.
        /// </summary>
        private float nextCheck;
        private bool god;
        private bool noEnemies;
        /// <summary>
        /// FixedUpdate treats "stop" as off and any word other than back, left, right or circle as
        /// forward.
        /// </summary>
        private string run = "stop";
        private bool turnAround;
        /// <summary>
        /// Zero or less means the camera is left alone.
        /// </summary>
        private float zoomFov;
        /// <summary>
        /// Holds only directors this component disabled, so directors disabled by other code are
        /// never re-enabled here.
        /// </summary>
        private readonly List<CombatDirector> pausedDirectors = new List<CombatDirector>();
        /// <summary>
        /// Grows for as long as circle mode runs and is never reset.
        /// </summary>
        private float runAngle;
        /// <summary>
        /// Animator disabled by pauseanim. Update re-enables it once unscaled time reaches
        /// resumeAnimatorAt.
        /// </summary>
        private Animator pausedAnimator;
        private float resumeAnimatorAt;
        /// <summary>
        /// Both flags are set while parsing and consumed later in the same Update, after the model
        /// and time scale are settled.
        /// </summary>
        private bool killPending;
        private bool dumpPending;
        private GohanUltimateLook ultLook;
        private bool headCam;
        /// <summary>
        /// Distance from the head pivot, in world units. Yaw and pitch are degrees relative to the
        /// model's horizontal facing.
        /// </summary>
        private float headDist = 1.2f;
        private float headYaw;
        private float headPitch;
        private bool loggedHeadCam;
        /// <summary>
        /// Static, so the SetCameraState hook is installed once for all instances and serves every
        /// one of them through the all list.
        /// </summary>
        private static bool headCamHooked;
        private static readonly List<GohanDevTest> all = new List<GohanDevTest>();
        /// <summary>
        /// poseState is the pose requested by the file. heldPose is the one currently frozen, kept
        /// so that dropping the pose line can release it.
        /// </summary>
        private string poseState;
        private string heldPose;
        private float poseTime;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            // Each instance subscribes its own callback and removes it in OnDestroy.
            Camera.onPreCull += ZoomCamera;
            all.Add(this);
            if (!headCamHooked)
            {
                headCamHooked = true;
                On.RoR2.CameraRigController.SetCameraState += HeadCamState;
            }
        }

        private void OnDestroy()
        {
            all.Remove(this);
            Camera.onPreCull -= ZoomCamera;
            // directors paused by noenemies spawn again once this body is gone
            foreach (CombatDirector d in pausedDirectors)
            {
                if (d) d.enabled = true;
            }
        }

        private void ZoomCamera(Camera cam)
        {
            // Runs for every camera before culling, so it leaves early unless zoom is on and this
            // client controls the body.
            if (zoomFov <= 0f || !cam || !body || !body.hasEffectiveAuthority) return;
            bool playerCamera = false;
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
            {
                // Only cameras owned by a camera rig count, so other cameras in the scene keep
                // their settings.
                if (rig && rig.sceneCam == cam) playerCamera = true;
            }
            if (!playerCamera) return;
            cam.fieldOfView = zoomFov;
            Vector3 target = body.corePosition;
            // The rig's rotation is overwritten every frame so the body's core stays centred at
            // the narrow field of view.
            cam.transform.rotation = Quaternion.LookRotation(target - cam.transform.position, Vector3.up);
        }

        /// <summary>
        /// Finds the first skinned renderer, active or not, whose name starts with "Ult". It writes
        /// that renderer's posed and bind-pose meshes as OBJ files and a per-bone text report into
        /// dir.
        /// </summary>
        private static void DumpHair(Transform model, string dir)
        {
            SkinnedMeshRenderer smr = null;
            foreach (SkinnedMeshRenderer r in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (r.name.StartsWith("Ult"))
                {
                    smr = r;
                    break;
                }
            }
            if (!smr || !smr.sharedMesh)
            {
                Log.Warning("[GohanTest] no Ult hair renderer");
                return;
            }
            Mesh baked = new Mesh();
            // Bakes the current skinned pose with the renderer's scale applied.
            smr.BakeMesh(baked, true);
            Mesh bind = smr.sharedMesh;
            // The baked mesh keeps the bind mesh's topology, so both OBJ files share one triangle
            // list.
            int[] tris = bind.triangles;
            WriteObj(Path.Combine(dir, "ulthair_baked.obj"), baked.vertices, tris);
            WriteObj(Path.Combine(dir, "ulthair_bind.obj"), bind.vertices, tris);
            Transform[] bones = smr.bones;
            Matrix4x4[] bindPoses = bind.bindposes;
            int ihead = System.Array.FindIndex(bones, b => b && b.name == "HEAD");
            System.Text.StringBuilder info = new System.Text.StringBuilder();
            info.AppendLine("renderer " + smr.name + " bones " + bones.Length + " root " + (smr.rootBone ? smr.rootBone.name : "none") + " head index " + ihead + " lossyScale " + smr.transform.lossyScale);
            Matrix4x4 rootInv = smr.transform.worldToLocalMatrix;
            // The skinning matrix of the HEAD bone, or identity when no bone has that name.
            Matrix4x4 head = ihead >= 0 ? bones[ihead].localToWorldMatrix * bindPoses[ihead] : Matrix4x4.identity;
            int[] counts = new int[bones.Length];
            // Counts the vertices that reference each bone. Slot 0 is always counted and slots 1
            // to 3 only when their weight is positive.
            foreach (BoneWeight bw in bind.boneWeights)
            {
                counts[bw.boneIndex0]++;
                if (bw.weight1 > 0f) counts[bw.boneIndex1]++;
                if (bw.weight2 > 0f) counts[bw.boneIndex2]++;
                if (bw.weight3 > 0f) counts[bw.boneIndex3]++;
            }
            for (int i = 0; i < bones.Length; i++)
            {
                Transform bone = bones[i];
                if (!bone)
                {
                    info.AppendLine(i + " MISSING");
                    continue;
                }
                Matrix4x4 skin = bone.localToWorldMatrix * bindPoses[i];
                // p is the bone's origin in bind-space mesh coordinates. p2 lies 5 units along the
                // bone's local x axis.
                Vector3 p = bindPoses[i].inverse.MultiplyPoint3x4(Vector3.zero);
                Vector3 p2 = p + bindPoses[i].inverse.MultiplyVector(Vector3.right) * 5f;
                // off is the distance, in renderer-local space, between where this bone and the
                // HEAD bone would each carry a point at p. offAlong does the same at p2, so a
                // rotation difference shows even when the origins agree. A bone that moves rigidly
                // with HEAD reports 0 for both.
                float off = (rootInv.MultiplyPoint3x4(skin.MultiplyPoint3x4(p)) - rootInv.MultiplyPoint3x4(head.MultiplyPoint3x4(p))).magnitude;
                float offAlong = (rootInv.MultiplyPoint3x4(skin.MultiplyPoint3x4(p2)) - rootInv.MultiplyPoint3x4(head.MultiplyPoint3x4(p2))).magnitude;
                info.AppendLine(i + " " + bone.name + " parent " + (bone.parent ? bone.parent.name : "-") + " verts " + counts[i] + " off " + off.ToString("0.000") + " offAlong " + offAlong.ToString("0.000") + " local " + bone.localPosition.ToString("F4") + " " + bone.localRotation.eulerAngles.ToString("F1") + " scale " + bone.localScale.ToString("F3"));
            }
            File.WriteAllText(Path.Combine(dir, "ulthair_bones.txt"), info.ToString());
            // Only the runtime baked mesh is destroyed. The shared bind mesh belongs to the
            // renderer.
            Object.Destroy(baked);
            Log.Info("[GohanTest] hair dumped to " + dir);
        }

        /// <summary>
        /// Writes vertices and faces in OBJ text form. Invariant culture with "R" formatting keeps
        /// a '.' decimal point and round-trip precision on any locale.
        /// </summary>
        private static void WriteObj(string file, Vector3[] v, int[] tris)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            var ci = CultureInfo.InvariantCulture;
            foreach (Vector3 p in v) sb.Append("v ").Append(p.x.ToString("R", ci)).Append(' ').Append(p.y.ToString("R", ci)).Append(' ').Append(p.z.ToString("R", ci)).Append('\n');
            // OBJ indices are 1-based, so triangle 0, 1, 2 is written as "f 1 2 3". The t + 2
            // bound drops an incomplete trailing triple.
            for (int t = 0; t + 2 < tris.Length; t += 3) sb.Append("f ").Append(tris[t] + 1).Append(' ').Append(tris[t + 1] + 1).Append(' ').Append(tris[t + 2] + 1).Append('\n');
            File.WriteAllText(file, sb.ToString());
        }

        /// <summary>
        /// Runs for every camera rig's SetCameraState. It picks the last instance in the list that
        /// has headcam on and whose body is the rig's target; with none, the state passes through
        /// unchanged.
        /// </summary>
        private static void HeadCamState(On.RoR2.CameraRigController.orig_SetCameraState orig, CameraRigController self, RoR2.CameraState state)
        {
            GohanDevTest t = null;
            foreach (GohanDevTest d in all)
            {
                if (d && d.headCam && d.body && self && self.target == d.body.gameObject) t = d;
            }
            if (t && t.headCam && t.body && self && self.target == t.body.gameObject && t.body.modelLocator && t.body.modelLocator.modelTransform)
            {
                Transform m = t.body.modelLocator.modelTransform;
                Transform head = null;
                foreach (Transform x in m.GetComponentsInChildren<Transform>(true))
                {
                    if (x.name == "HEAD")
                    {
                        head = x;
                        break;
                    }
                }
                // The pivot is 0.12 units above the HEAD bone, or the body's core position when no
                // bone has that name.
                Vector3 pivot = head ? head.position + Vector3.up * 0.12f : t.body.corePosition;
                Vector3 facing = (t.body.modelLocator.modelBaseTransform ? t.body.modelLocator.modelBaseTransform : m).forward;
                // The facing is flattened to the horizontal plane, so a tilted model does not tilt
                // the orbit.
                facing.y = 0f;
                facing.Normalize();
                Vector3 egoDir = Quaternion.AngleAxis(t.headYaw, Vector3.up) * facing;
                // Yaw turns the direction about the vertical, and pitch turns it about the
                // horizontal axis at right angles to it. With the defaults 1.2, 0 and 0, the
                // camera sits 1.2 units straight in front of the face looking back at it, and a
                // yaw of 180 puts it behind the head.
                egoDir = Quaternion.AngleAxis(-t.headPitch, Vector3.Cross(Vector3.up, egoDir)) * egoDir;
                state.position = pivot + egoDir * t.headDist;
                state.rotation = Quaternion.LookRotation(pivot - state.position, Vector3.up);
                // A fixed 40 degree field of view while the head camera is on.
                state.fov = 40f;
                if (!t.loggedHeadCam)
                {
                    t.loggedHeadCam = true;
                    Log.Info("[GohanTest] headcam on, head bone " + (head ? "found" : "missing"));
                }
            }
            // orig is always called, with either the edited state or the untouched one.
            orig(self, state);
        }

        /// <summary>
        /// While a pose is requested, it replays that state on the "FullBody, Override" layer at
        /// poseTime (normalized time) every frame and sets the float parameter
        /// "&lt;state&gt;.playbackRate" to 0. Once the request is cleared, it sets that parameter
        /// back to 1 and cross-fades the layer to "Empty" over 0.2 seconds.
        /// </summary>
        private void HoldPose()
        {
            Animator a = body && body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<Animator>() : null;
            if (!a) return;
            int layer = a.GetLayerIndex("FullBody, Override");
            if (layer < 0) return;
            if (poseState != null)
            {
                a.Play(poseState, layer, poseTime);
                a.SetFloat(poseState + ".playbackRate", 0f);
                heldPose = poseState;
            }
            else if (heldPose != null)
            {
                a.SetFloat(heldPose + ".playbackRate", 1f);
                a.CrossFadeInFixedTime("Empty", 0.2f, layer);
                heldPose = null;
            }
        }

        private void Update()
        {
            // Runs every frame, ahead of the poll throttle, so a held pose is reasserted
            // continuously.
            if (body && (poseState != null || heldPose != null)) HoldPose();
            // Uses unscaled time, so a slowed game does not stretch a pauseanim pause.
            if (pausedAnimator && Time.unscaledTime >= resumeAnimatorAt)
            {
                pausedAnimator.enabled = true;
                pausedAnimator = null;
            }
            if (Time.unscaledTime < nextCheck) return;
            nextCheck = Time.unscaledTime + 0.5f;
            // Only the client that controls the body reads the file.
            if (!body || !body.hasEffectiveAuthority) return;
            string path = FilePath;
            if (!File.Exists(path)) return;
            System.DateTime write = File.GetLastWriteTimeUtc(path);
            // With the file unchanged, Apply still runs at each poll, so newly spawned monsters
            // keep dying and god mode stays set.
            if (write == lastWrite)
            {
                Apply();
                return;
            }
            string[] lines;
            try { lines = File.ReadAllLines(path); }
            catch { return; }
            // recorded once read, so a file locked mid-save is read again at the next poll
            lastWrite = write;
            // Lasting settings reset here so that deleting a line turns its effect off. The local
            // speed also starts at 1, so removing the speed line restores normal time.
            god = noEnemies = turnAround = false;
            zoomFov = 0f;
            run = "stop";
            float speed = 1f;
            bool ultraverse = false;
            headCam = false;
            poseState = null;
            foreach (string raw in lines)
            {
                // Tokens are lowercased for matching.
                string[] parts = raw.Trim().ToLowerInvariant().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                switch (parts[0])
                {
                    case "god": god = true; break;
                    case "noenemies": noEnemies = true; break;
                    // A bare "run" means forward.
                    case "run": run = parts.Length > 1 ? parts[1] : "forward"; break;
                    case "speed":
                        // A failed parse leaves speed at 0, which the later clamp turns into 0.05.
                        if (parts.Length > 1) float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out speed);
                        break;
                    case "intro": PlayIntro(); break;
                    case "flip": PlayFlip(); break;
                    case "face": turnAround = true; break;
                    case "pose":
                        if (parts.Length > 1)
                        {
                            // The state name is taken from the original line, not the lowercased
                            // tokens, so its letter case is kept for the Animator lookup.
                            string[] full = raw.Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                            poseState = full[1];
                            poseTime = 0f;
                            if (parts.Length > 2) System.Single.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out poseTime);
                            Log.Info("[GohanTest] pose " + poseState + " at " + poseTime);
                        }
                        break;
                    case "kickimpact":
                        GohanKickFX.Impact(body.corePosition + body.transform.forward * 3f + Vector3.up * 0.3f, body.transform.forward, 1f);
                        break;
                    case "kicklaunch":
                        GohanKickFX.Launch(body.corePosition, body.transform.forward, body.gameObject);
                        break;
                    case "tension":
                    {
                        int v = 100;
                        // Defaults to 100 when no value is given.
                        if (parts.Length > 1) int.TryParse(parts[1], out v);
                        GohanTension t = GohanTension.Of(body);
                        if (t) t.DevSet(v);
                        break;
                    }
                    case "unleash":
                    {
                        GohanTension t = GohanTension.Of(body);
                        if (t) t.DevUnleash();
                        break;
                    }
                    case "awaken":
                    {
                        float d = 30f;
                        if (parts.Length > 1) System.Single.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                        // Only the server adds the buff. Clients just log the request.
                        if (NetworkServer.active && GohanBuffs.awakenBuff) body.AddTimedBuff(GohanBuffs.awakenBuff, d);
                        Log.Info("[GohanTest] awaken " + d + "s");
                        break;
                    }
                    case "feather":
                    {
                        int want = 1;
                        if (parts.Length > 1) int.TryParse(parts[1], out want);
                        // Sets the feather count to exactly want, giving or removing only the
                        // difference. For example, with 3 held and "feather 1", 2 are removed.
                        if (NetworkServer.active && body.inventory)
                        {
                            int have = body.inventory.GetItemCount(RoR2Content.Items.Feather);
                            if (want > have) body.inventory.GiveItem(RoR2Content.Items.Feather, want - have);
                            else if (want < have) body.inventory.RemoveItem(RoR2Content.Items.Feather.itemIndex, have - want);
                        }
                        Log.Info("[GohanTest] feathers " + want);
                        break;
                    }
                    case "freeze":
                    {
                        float d = 4f;
                        if (parts.Length > 1) System.Single.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                        SetStateOnHurt h = body.GetComponent<SetStateOnHurt>();
                        if (h && NetworkServer.active) h.SetFrozen(d);
                        Log.Info("[GohanTest] freeze " + d + " (" + (h ? "ok" : "no SetStateOnHurt") + ")");
                        break;
                    }
                    case "pauseanim":
                    {
                        float d = 6f;
                        if (parts.Length > 1) System.Single.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                        // Disables the model's Animator, freezing the current frame until the
                        // delay in unscaled seconds has passed.
                        pausedAnimator = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<Animator>() : null;
                        if (!pausedAnimator) break;
                        pausedAnimator.enabled = false;
                        resumeAnimatorAt = Time.unscaledTime + d;
                        break;
                    }
                    case "kill": killPending = true; break;
                    // Kept only while the line is present. The look is applied once and restored
                    // once the line disappears.
                    case "ult": ultraverse = true; break;
                    case "hairdump": dumpPending = true; break;
                    case "headcam":
                        headCam = true;
                        headDist = 1.2f;
                        headYaw = 0f;
                        headPitch = 0f;
                        if (parts.Length > 1) System.Single.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out headDist);
                        if (parts.Length > 2) System.Single.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out headYaw);
                        if (parts.Length > 3) System.Single.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out headPitch);
                        break;
                    case "zoom":
                        zoomFov = 14f;
                        // A failed parse leaves zoomFov at 0, which turns zoom off.
                        if (parts.Length > 1) System.Single.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out zoomFov);
                        break;
                }
            }
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            if (ultraverse && !ultLook && model) ultLook = GohanUltimateLook.Apply(model);
            else if (!ultraverse && ultLook)
            {
                ultLook.Restore();
                ultLook = null;
            }
            // Clamped to the range 0.05 to 2, so "speed 0" still lets the game crawl forward.
            Time.timeScale = Mathf.Clamp(speed, 0.05f, 2f);
            if (dumpPending && model)
            {
                dumpPending = false;
                // The dump goes next to the command file. Any exception is logged instead of
                // stopping the rest of the poll.
                try { DumpHair(model, Path.GetDirectoryName(path)); }
                catch (System.Exception e) { Log.Warning("[GohanTest] hair dump failed: " + e); }
            }
            Log.Info("[GohanTest] god=" + god + " noenemies=" + noEnemies + " run=" + run + " speed=" + Time.timeScale);
            Apply();
            // Only the server acts on kill, and never while god is on. The health component's god
            // mode is cleared before Suicide is called.
            if (killPending && NetworkServer.active && body.healthComponent && !god)
            {
                body.healthComponent.godMode = false;
                body.healthComponent.Suicide();
                Log.Info("[GohanTest] kill");
            }
            // Cleared even when the kill was skipped, so it never carries over to a later save.
            killPending = false;
        }

        /// <summary>
        /// Server only. Pushes god mode, and while noenemies is set, disables every enabled combat
        /// director and kills every living monster, on each poll.
        /// </summary>
        private void Apply()
        {
            if (!NetworkServer.active) return;
            if (body.healthComponent) body.healthComponent.godMode = god;
            if (noEnemies)
            {
                // Snapshots are iterated, so the loops never walk a live list that disabling
                // directors or killing monsters can change.
                foreach (CombatDirector d in CombatDirector.instancesList.ToArray())
                {
                    // Only enabled directors are taken, so repeated polls do not add the same
                    // director twice.
                    if (d && d.enabled)
                    {
                        d.enabled = false;
                        pausedDirectors.Add(d);
                    }
                }
                foreach (TeamComponent t in TeamComponent.GetTeamMembers(TeamIndex.Monster).ToArray())
                {
                    CharacterBody b = t ? t.body : null;
                    if (b && b.healthComponent && b.healthComponent.alive) b.healthComponent.Suicide();
                }
            }
            else if (pausedDirectors.Count > 0)
            {
                // Turning noenemies off re-enables just the directors this component paused.
                foreach (CombatDirector d in pausedDirectors)
                {
                    if (d) d.enabled = true;
                }
                pausedDirectors.Clear();
            }
        }

        /// <summary>
        /// Turns the model base a further 180 degrees about the vertical, on top of whatever
        /// rotation it has when LateUpdate runs.
        /// </summary>
        private void LateUpdate()
        {
            if (!turnAround || !body || !body.modelLocator || !body.modelLocator.modelBaseTransform) return;
            Transform model = body.modelLocator.modelBaseTransform;
            model.rotation = Quaternion.AngleAxis(180f, Vector3.up) * model.rotation;
        }

        private void FixedUpdate()
        {
            // Overwrites the body's move input each physics step while a run direction is set.
            if (!body || !body.hasEffectiveAuthority || !body.inputBank || run == "stop") return;
            Vector3 aim = body.inputBank.aimDirection;
            aim.y = 0f;
            // When aiming almost straight up or down, the flattened aim is too short, so the
            // object's forward is used instead.
            if (aim.sqrMagnitude < 0.01f) aim = transform.forward;
            aim.Normalize();
            // Vector3.Cross(up, aim) points to the right of the aim direction.
            Vector3 side = Vector3.Cross(Vector3.up, aim);
            Vector3 move = run == "back" ? -aim
                : run == "left" ? -side
                : run == "right" ? side
                : run == "circle" ? (Quaternion.AngleAxis(runAngle += Time.fixedDeltaTime * 60f, Vector3.up) * aim)
                : aim;
            body.inputBank.moveVector = move;
        }

        private void PlayIntro()
        {
            EntityStateMachine esm = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!esm) return;
            // Queued with Death priority, so it interrupts nearly any state and always restarts
            // the intro.
            esm.SetInterruptState(new GohanSpawnIntro { force = true }, InterruptPriority.Death);
        }

        private void PlayFlip()
        {
            EntityStateMachine esm = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            GohanFlightController flight = body.GetComponent<GohanFlightController>();
            if (!esm || !body.hasEffectiveAuthority) return;
            Vector3 dir = body.inputBank ? body.inputBank.aimDirection : transform.forward;
            // Passes the aim direction, and whether the flight controller reports flying, into the
            // flip state.
            esm.SetNextState(new BeastKickFlip { direction = dir, wasFlying = flight && flight.isFlying });
        }
    }
}
