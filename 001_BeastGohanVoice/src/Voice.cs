/*
 * Plays English voice cues and combat effects for the Beast Gohan survivor that another plugin
 * adds. Awake reads the settings, finds that plugin's assembly and installs Harmony postfixes on
 * its skill states and components, plus game hooks for skill activation, state changes, death and
 * the character select screen. The postfixes are static and reach the one plugin object through
 * the static instance field; some queue melee effects for Update and others call Play directly.
 * Play ranks each cue against the one still sounding and passes accepted cues to StartClip, which
 * picks a clip file and starts it. Other players' Beast Gohans are voiced through OtherPlayerSound
 * at a share of your volume that fades with distance.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using RoR2;
using RoR2.UI;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using HarmonyLib;

namespace BeastGohanVoice {
    /// <summary>
    /// The hard dependency on the survivor plugin makes BepInEx load it first, which Awake needs
    /// when it reads that plugin from Chainloader.PluginInfos.
    /// </summary>
    [BepInPlugin(Id, "Beast Gohan English Voice", "1.0.25")]
    [BepInDependency(Survivor)]
    public sealed class Voice : BaseUnityPlugin {
        /// <summary>
        /// Used both as the plugin GUID and as the Harmony id, so UnpatchSelf in OnDestroy removes
        /// exactly the patches made here.
        /// </summary>
        private const string Id = "com.velbenix.BeastGohanVoice";
        private const string Survivor = "com.velbenix.BeastGohan";
        private const string States = "EvriNia.Survivors.Gohan.SkillStates.";
        /// <summary>
        /// Harmony postfixes are static, so they reach plugin state through this field. Awake sets
        /// it only on Windows, and Update and OnDestroy do nothing unless it equals this object.
        /// </summary>
        private static Voice instance;
        private Harmony harmony;
        private ConfigEntry<bool> voicesEnabled;
        /// <summary>
        /// Holds the cues already started once, so the log gets a single info line per cue.
        /// </summary>
        private readonly HashSet<string> firstPlayback = new HashSet<string>();
        /// <summary>
        /// Replaced in ResetOwner, so hurt and death state never carries over from one body to the
        /// next.
        /// </summary>
        private DamageReaction reaction = new DamageReaction();
        private string root;
        private string mixDirectory;
        /// <summary>
        /// Read once in Awake. A value of 0 makes StartClip refuse every clip and makes
        /// OtherPlayerSound skip voices.
        /// </summary>
        private int gain;
        private ConfigEntry<int> hurtPercent;
        /// <summary>
        /// Each CuePool lists the clip names that one cue draws from in ResolveClip.
        /// </summary>
        private readonly CuePool hurtLines =
            new CuePool("Hurt", "Hurt2", "Hurt3");
        private readonly System.Random voiceRandom = new System.Random();
        /// <summary>
        /// Compared with the motor's jumpCount each frame, so only an increase counts as a new
        /// jump.
        /// </summary>
        private int lastJumpCount;
        private bool flying;
        /// <summary>
        /// The earliest real time at which another jump grunt may play. Play sets it 12 seconds
        /// after a grunt starts.
        /// </summary>
        private float nextJumpGrunt;
        private CombatAudio combat;
        private ConfigEntry<int> effectsVolume;
        private Type comboType;
        /// <summary>
        /// The combo state that last queued PunchHit, so one swing that hits with two hitboxes
        /// queues only one impact sound.
        /// </summary>
        private EntityState lastPunchHit;
        private readonly PrimaryTiming primaryTiming =
            new PrimaryTiming();
        private readonly CuePool grunts =
            new CuePool("Combo", "Combo2", "Combo3", "Combo4", "Combo5",
                "Combo6");
        /// <summary>
        /// The cue last started and not yet stopped. "Select" and "Death" get special handling when
        /// owners change or the select screen closes.
        /// </summary>
        private string current;
        private readonly CuePool selectLines =
            new CuePool("Select", "Select2", "Select3", "Select4");
        private Type firingType, chargeType, guardType;
        /// <summary>
        /// The last states seen on the special and utility machines. ObserveGuardAndBeam reacts
        /// only when one of them changes.
        /// </summary>
        private EntityState lastSpecial, lastUtility;
        /// <summary>
        /// Starts at -10 so the first select line is not held back by the 4-second spacing in
        /// MenuLanded.
        /// </summary>
        private float lastSelectLine = -10f;
        private CharacterSelectController selectionScreen;
        private bool gohanSelected;
        /// <summary>
        /// Together with priority, this decides in Play whether a new cue may cut in on the current
        /// one.
        /// </summary>
        private float busyUntil;
        /// <summary>
        /// Jump cues draw from the first three combo clips.
        /// </summary>
        private readonly CuePool jumps = new CuePool("Combo", "Combo2", "Combo3");
        private readonly CuePool unleashLines =
            new CuePool("Unleash", "Unleash2");
        private readonly CuePool kickLines =
            new CuePool("Kick", "Kick2", "Kick3", "Kick4");
        private readonly CuePool finisherLines =
            new CuePool("Finisher", "Finisher2");
        private readonly MeleeOutput voiceOut = new MeleeOutput();
        /// <summary>
        /// Filled by hooks at hit or swing time and drained in Update, but only while the local
        /// body is a living Beast Gohan.
        /// </summary>
        private readonly System.Collections.Generic.Queue<string> meleeEffects =
            new System.Collections.Generic.Queue<string>();
        private int priority;
        /// <summary>
        /// The body whose cues are being tracked. Any change goes through ResetOwner.
        /// </summary>
        private CharacterBody owner;
        private bool counter, awakened;
        /// <summary>
        /// -1 means the buff has not been found yet. Update retries the catalog lookup every frame
        /// until it succeeds.
        /// </summary>
        private BuffIndex counterIndex = (BuffIndex)(-1);
        private BuffIndex awakenIndex = (BuffIndex)(-1);
        private readonly HashSet<string> warnings = new HashSet<string>();
        /// <summary>
        /// Starts at -1 so the first PickRayCue draw never has to roll again.
        /// </summary>
        private int lastRayKind = -1;
        private string lastRayLine;
        /// <summary>
        /// Built lazily by RayLines and then kept, so later files are not picked up during the
        /// session.
        /// </summary>
        private List<string> rayLines;
        private bool gamePaused;
        private ConfigEntry<int> otherPlayersPercent;
        /// <summary>
        /// Maps each other player's body to the real time when its voice is free again.
        /// OtherPlayerSound clears it once it grows past 16 entries.
        /// </summary>
        private readonly Dictionary<CharacterBody, float> otherVoiceBusy =
            new Dictionary<CharacterBody, float>();
        [DllImport("winmm.dll", EntryPoint = "PlaySoundW", ExactSpelling = true,
            CharSet = CharSet.Unicode)]
        private static extern bool PlaySoundW(string file, IntPtr module,
            uint flags);

        /// <summary>
        /// Hooks for optional states are installed only when the target type or method exists. Hook
        /// logs and skips any other target it cannot find, so a changed survivor plugin loses
        /// single cues instead of failing to load.
        /// </summary>
        private void Awake() {
            // The audio is a Windows API; there's nothing to do elsewhere.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                // Returning before instance is set means no events, no patches and no config
                // entries. Update and OnDestroy then see instance != this and do nothing.
                return;
            }
            instance = this;
            voicesEnabled = Config.Bind("Playback", "Enabled", true,
                "Play English cues for your local Beast Gohan.");
            root = Path.Combine(Path.GetDirectoryName(Info.Location),
                "Voices");
            // Kept as a plain int. The other settings keep their ConfigEntry and are read live at
            // each use.
            gain = Config.Bind("Playback", "VoiceVolumePercent", 25,
                new ConfigDescription(
                    "Voice gain relative to 1.0.5. Restart the game after " +
                    "changing it.",
                    new AcceptableValueRange<int>(0, 100))).Value;
            hurtPercent = Config.Bind("Playback", "HeavyHitPercent", 20,
                new ConfigDescription(
                    "Health plus shield lost to a single hit, as a percent " +
                    "of the maximum, to trigger a hurt grunt.",
                    new AcceptableValueRange<int>(1, 100)));
            // Every reflected type below comes from the survivor plugin's assembly. The hard
            // dependency guarantees its PluginInfos entry exists.
            Assembly assembly = Chainloader.PluginInfos[Survivor].Instance
                .GetType().Assembly;
            harmony = new Harmony(Id);
            // The server sees every damage report. Pure clients get only notifications, which
            // ClientHit hands to DamageReaction for Update to act on.
            GlobalEventManager.onServerDamageDealt += ServerHit;
            GlobalEventManager.onClientDamageNotified += ClientHit;
            // A prefix, so Die runs before the body's own death handling starts.
            harmony.Patch(AccessTools.Method(typeof(CharacterBody),
                    "OnDeathStart"), prefix: new HarmonyMethod(typeof(Voice),
                    nameof(DeathStarted)));
            // Assembly.GetType returns null for a missing type. Comparisons against a null type
            // then never match, so that sound simply never plays.
            chargeType = assembly.GetType(
                "EvriNia.Survivors.Gohan.SkillStates.ChargeBeamCannon");
            guardType = assembly.GetType(
                "EvriNia.Survivors.Gohan.SkillStates.BeastGuard");
            firingType = assembly.GetType(
                "EvriNia.Survivors.Gohan.SkillStates.FireBeamCannon");
            if (firingType == null) {
                Logger.LogWarning("FireBeamCannon state unavailable for " +
                    "voice playback.");
            }
            Type screenType = typeof(CharacterSelectController);
            harmony.Patch(AccessTools.Method(screenType, "OnEnable"),
                postfix: new HarmonyMethod(typeof(Voice),
                    nameof(SelectionOpened)));
            harmony.Patch(AccessTools.Method(screenType, "OnDisable"),
                postfix: new HarmonyMethod(typeof(Voice),
                    nameof(SelectionClosed)));
            // Runs for every body's skills. SkillActivated filters down to the local Beast Gohan.
            harmony.Patch(AccessTools.Method(typeof(CharacterBody),
                    "OnSkillActivated", new[] { typeof(GenericSkill) }),
                postfix: new HarmonyMethod(typeof(Voice),
                    nameof(SkillActivated)));
            // SetState runs for every state machine in the game, which is why StateChanged sorts
            // by body before doing anything.
            harmony.Patch(AccessTools.Method(typeof(EntityStateMachine),
                    "SetState", new[] { typeof(EntityState) }),
                postfix: new HarmonyMethod(typeof(Voice),
                    nameof(StateChanged)));
            effectsVolume = Config.Bind("Playback",
                "CombatEffectsVolumePercent", 26,
                new ConfigDescription(
                    "Local attack and impact effects volume.",
                    new AcceptableValueRange<int>(0, 100)));
            otherPlayersPercent = Config.Bind("Playback",
                "OtherPlayersPercent", 35,
                new ConfigDescription(
                    "Co-op: volume of other players' Beast Gohan voice lines " +
                    "and move sounds, as a percent of your own. They also " +
                    "fade with distance. 0 turns them off.",
                    new AcceptableValueRange<int>(0, 100)));
            combat = new CombatAudio(
                Path.Combine(Path.GetDirectoryName(Info.Location), "Effects"),
                message => Logger.LogInfo(message));
            comboType = assembly.GetType(
                "EvriNia.Survivors.Gohan.SkillStates.BeastCombo");
            // This is a base-class method shared by many melee states. PunchHit keeps only calls
            // whose state type is exactly BeastCombo.
            Hook(assembly,
                "EvriNia.Modules.BaseStates.BaseMeleeAttack",
                "OnHitEnemyAuthority", nameof(PunchHit));
            Hook(assembly,
                "EvriNia.Survivors.Gohan.SkillStates.BeastKick",
                "OnHit", nameof(KickHit));
            if (assembly.GetType("EvriNia.Survivors.Gohan.SkillStates." +
                    "BeastKickFlip") != null) {
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.BeastKickFlip",
                    "OnEnter", nameof(KickFlip));
            }
            Type counterType = assembly.GetType(
                "EvriNia.Survivors.Gohan.SkillStates.BeastGuardCounter");
            // The three counter hooks are installed together, and only when SZVanish exists as a
            // non-public instance method.
            if (counterType?.GetMethod("SZVanish",
                    BindingFlags.Instance | BindingFlags.NonPublic) != null) {
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.BeastGuardCounter",
                    "SZVanish", nameof(CounterVanish));
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.BeastGuardCounter",
                    "SZDive", nameof(CounterDive));
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.BeastGuardCounter",
                    "SZSmash", nameof(CounterSmash));
            }
            Hook(assembly,
                "EvriNia.Survivors.Gohan.Components.GohanFlightController",
                "TakeOff", nameof(TakeOff));
            Hook(assembly,
                "EvriNia.Survivors.Gohan.SkillStates.BeastUnleash",
                "SZUnleash", nameof(UnleashStarted));
            Hook(assembly,
                "EvriNia.Survivors.Gohan.SkillStates.BeastFinisher",
                "SZCutIn", nameof(FinisherCutIn));
            Hook(assembly,
                "EvriNia.Survivors.Gohan.SkillStates.BeastFinisher",
                "SZBlast", nameof(FinisherBlast));
            Hook(assembly,
                "EvriNia.Survivors.Gohan.Components.GohanTension",
                "SZReady", nameof(BeastReady));
            Hook(assembly,
                "EvriNia.Survivors.Gohan.Components.GohanTension",
                "SZExhausted", nameof(BeastExhausted));
            Hook(assembly,
                "EvriNia.Survivors.Gohan.Components.GohanFlightController",
                "Land", nameof(Landed));
            if (assembly.GetType(
                    "EvriNia.Survivors.Gohan.SkillStates.SuperBeamCannon")
                    != null) {
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.SuperBeamCannon",
                    "SZStart", nameof(SuperStart));
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.SuperBeamCannon",
                    "SZLineOne", nameof(SuperLineOne));
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.SuperBeamCannon",
                    "SZLineTwo", nameof(SuperLineTwo));
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.SuperBeamCannon",
                    "SZCannonLine", nameof(SuperCannonLine));
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.SuperBeamCannon",
                    "SZFire", nameof(SuperFire));
            }
            if (assembly.GetType(
                    "EvriNia.Survivors.Gohan.SkillStates." +
                    "SuperExplosiveRay") != null) {
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.SuperExplosiveRay",
                    "SZRayStart", nameof(RayStart));
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.SuperExplosiveRay",
                    "SZRayFire", nameof(RayFire));
                Hook(assembly,
                    "EvriNia.Survivors.Gohan.SkillStates.SuperExplosiveRay",
                    "SZRayBoom", nameof(RayBoom));
            }
            Hook(assembly,
                "EvriNia.Survivors.Gohan.Components.GohanMenuIdle",
                "PlantedFeet", nameof(MenuLanded));
        }

        /// <summary>
        /// DeclaredOnly means a method inherited from a base type is not found here; the caller
        /// must name the declaring type. The callback is a static Voice method, found by name, and
        /// runs as a postfix.
        /// </summary>
        private void Hook(Assembly assembly, string typeName, string name,
                string callback) {
            Type type = assembly.GetType(typeName);
            MethodInfo method = type?.GetMethod(name,
                BindingFlags.Instance | BindingFlags.Public |
                BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (method == null) {
                Logger.LogWarning("Missing voice trigger " + typeName + "." +
                    name);
                return;
            }
            harmony.Patch(method,
                postfix: new HarmonyMethod(typeof(Voice), callback));
        }
        // The screen is global, so the local player's choice is read
        // separately in UpdateSelection.
        private static void SelectionOpened(CharacterSelectController __instance) {
            // Each newly enabled screen becomes the tracked one. Selection counts as unknown until
            // UpdateSelection reads the local user's preference.
            instance.selectionScreen = __instance;
            instance.gohanSelected = false;
        }

        private static void SelectionClosed(CharacterSelectController __instance) {
            // A disable from any screen other than the tracked one is ignored, so a stale screen
            // closing cannot clear the live one.
            if (instance.selectionScreen != __instance) {
                return;
            }
            instance.selectionScreen = null;
            instance.gohanSelected = false;
            // Only a select line is cut off. Any other cue is left to finish.
            if (instance.current == "Select") {
                instance.StopClip();
            }
        }

        /// <summary>
        /// Runs when the menu model's PlantedFeet fires. It plays a select line only while the
        /// selection screen is up and the local user prefers Beast Gohan, at most once per 4
        /// seconds of real time, so pausing time does not affect the spacing.
        /// </summary>
        private static void MenuLanded(Component __instance) {
            if (!instance || !instance.voicesEnabled.Value) {
                return;
            }
            if (!instance.selectionScreen ||
                    !instance.selectionScreen.isActiveAndEnabled) {
                return;
            }
            instance.UpdateSelection();
            float now = Time.realtimeSinceStartup;
            if (!instance.gohanSelected ||
                    now - instance.lastSelectLine < 4f) {
                return;
            }
            // lastSelectLine moves only when a clip really started, so a missing file does not
            // delay the next try.
            if (instance.StartClip("Select", 1)) {
                instance.lastSelectLine = now;
            }
        }

        /// <summary>
        /// The survivor is recognised by its body prefab name. Picking another survivor, or turning
        /// voices off, cuts a select line that is still playing.
        /// </summary>
        private void UpdateSelection() {
            NetworkUser user = LocalUserManager.GetFirstLocalUser()
                ?.currentNetworkUser;
            SurvivorDef survivor = user ? user.GetSurvivorPreference() : null;
            bool selected = survivor && survivor.bodyPrefab &&
                survivor.bodyPrefab.name == "BeastGohanBody";
            if (!selected || !voicesEnabled.Value) {
                if (current == "Select") {
                    StopClip();
                }
            }
            gohanSelected = selected;
        }

        /// <summary>
        /// Null when there is no local user or the user has no body yet, for example between stages
        /// or after death.
        /// </summary>
        private static CharacterBody LocalBody() {
            return LocalUserManager.GetFirstLocalUser()?.cachedBody;
        }

        /// <summary>
        /// Both this hook and StateChanged can ask for Combo or Kick on one press. A second request
        /// within the busy window fails Play's rank check, because it has the same rank as the
        /// playing cue. The GohanSuperExplosiveRay secondary is skipped because RayStart voices it.
        /// </summary>
        private static void SkillActivated(CharacterBody __instance, GenericSkill __0) {
            if (!__instance || !__0 ||
                    __instance.baseNameToken != "VELBENIX_GOHAN_NAME" ||
                    __instance != LocalBody()) {
                return;
            }
            SkillLocator skills = __instance.skillLocator;
            if (!skills) {
                return;
            }
            if (__0 == skills.primary) {
                instance.Play(__instance, "Combo");
            } else if (__0 == skills.secondary && (!__0.skillDef ||
                    __0.skillDef.skillName != "GohanSuperExplosiveRay")) {
                instance.Play(__instance, "Kick");
            }
        }

        /// <summary>
        /// Matches by game object, so any state machine on the local body counts as local.
        /// </summary>
        private static bool IsLocalState(EntityState state) {
            CharacterBody body = LocalBody();
            return body && state != null && state.outer &&
                body.gameObject == state.outer.gameObject;
        }


        /// <summary>
        /// Effects are queued instead of played here, so Update can drop them when the local body
        /// is not a living Beast Gohan.
        /// </summary>
        private static void Effect(EntityState state, string cue) {
            if (IsLocalState(state)) {
                instance.meleeEffects.Enqueue(cue);
            }
        }


        /// <summary>
        /// Only the local player's unleash is handled here. Other players' unleash is picked up by
        /// type name in OtherPlayerState.
        /// </summary>
        private static void UnleashStarted(EntityState __instance) {
            if (!IsLocalState(__instance)) {
                return;
            }
            instance.combat.Play("UnleashBurst", instance.effectsVolume.Value);
            instance.Play(LocalBody(), "Unleash");
        }

        /// <summary>
        /// Each SuperBeamCannon hook passes an effect, a voice cue or both to SuperSound, which
        /// sends them to local or other-player playback.
        /// </summary>
        private static void SuperStart(EntityState __instance) {
            SuperSound(__instance, "UnleashBurst", null);
        }

        private static void SuperLineOne(EntityState __instance) {
            SuperSound(__instance, null, "SuperBeam1");
        }

        private static void SuperLineTwo(EntityState __instance) {
            SuperSound(__instance, null, "SuperBeam2");
        }

        private static void SuperCannonLine(EntityState __instance) {
            SuperSound(__instance, "BeamCharge", "SuperBeamCannon");
        }

        /// <summary>
        /// FinisherBlast is added on top of BeamFire for the local player only. Other players hear
        /// just BeamFire through SuperSound.
        /// </summary>
        private static void SuperFire(EntityState __instance) {
            SuperSound(__instance, "BeamFire", null);
            if (IsLocalState(__instance)) {
                instance.combat.Play("FinisherBlast", instance.effectsVolume.Value);
            }

        }

        /// <summary>
        /// The instance check comes before PickRayCue because the cue is computed before
        /// SuperSound's own null check runs.
        /// </summary>
        private static void RayStart(EntityState __instance) {
            SuperSound(__instance, "RayCharge",
                instance ? instance.PickRayCue() : null);
        }


        private string PickRayCue() {
            int kind;
            do {
                // 40% a ray line, 30% a kick line, 30% silence, never the
                // same kind twice in a row
                int roll = voiceRandom.Next(10);
                kind = roll < 4 ? 0 : roll < 7 ? 1 : 2;
            } while (kind == lastRayKind);
            // Example: with lastRayKind 0, rolls 0 to 3 repeat the loop, so only 4 to 6 (Kick) or
            // 7 to 9 (silence) end it. Those two kinds are then equally likely.
            lastRayKind = kind;
            if (kind == 2) {
                return null;
            }
            if (kind == 1) {
                return "Kick";
            }
            // The list always holds at least ExplosiveRay, so Next(Count) always returns a valid
            // index.
            List<string> lines = RayLines();
            string cue = lines[voiceRandom.Next(lines.Count)];
            // same line twice from a plain draw is possible; re-roll so
            // back-to-back activations vary like the rest of the pool
            while (lines.Count > 1 && cue == lastRayLine) {
                cue = lines[voiceRandom.Next(lines.Count)];
            }
            lastRayLine = cue;
            return cue;
        }

        /// <summary>
        /// The result is cached on first use. The log line appears only when at least one optional
        /// RayLine file was found.
        /// </summary>
        private List<string> RayLines() {
            if (rayLines != null) {
                return rayLines;
            }
            rayLines = new List<string> { "ExplosiveRay" };
            // RayLine2..9 are optional; absent files simply leave that
            // line out of the draw
            for (int i = 2; i <= 9; i++) {
                string cue = "RayLine" + i;
                if (root != null && File.Exists(
                        Path.Combine(root, cue + ".wav"))) {
                    rayLines.Add(cue);
                }
            }
            if (rayLines.Count > 1) {
                Logger.LogInfo("Super Explosive Ray lines: " +
                    string.Join(", ", rayLines.ToArray()));
            }
            return rayLines;
        }

        private static void RayFire(EntityState __instance) {
            SuperSound(__instance, "RayFire", null);
        }

        private static void RayBoom(EntityState __instance) {
            SuperSound(__instance, "RayBoom", null);
        }

        /// <summary>
        /// Either argument may be null to skip that part. A local state plays at full settings and
        /// returns. Any other state is voiced only when its body is a Beast Gohan, through the
        /// per-player limits in OtherPlayerSound.
        /// </summary>
        private static void SuperSound(EntityState state, string effect,
                string cue) {
            if (!instance) {
                return;
            }
            if (IsLocalState(state)) {
                if (effect != null) {
                    instance.combat.Play(effect, instance.effectsVolume.Value);
                }
                if (cue != null) {
                    instance.Play(LocalBody(), cue);
                }
                return;
            }
            // Another player's synced sequence.
            CharacterBody body = state != null && state.outer
                ? state.outer.GetComponent<CharacterBody>() : null;
            if (body && body.baseNameToken == "VELBENIX_GOHAN_NAME") {
                instance.OtherPlayerSound(body, effect, cue, 1f);
            }
        }

        /// <summary>
        /// The Finisher cue has rank 5, so it interrupts whatever is playing.
        /// </summary>
        private static void FinisherCutIn(EntityState __instance) {
            if (!IsLocalState(__instance)) {
                return;
            }
            instance.combat.Play("FinisherCutIn", instance.effectsVolume.Value);
            instance.Play(LocalBody(), "Finisher");
        }

        private static void FinisherBlast(EntityState __instance) {
            if (IsLocalState(__instance)) {
                instance.combat.Play("FinisherBlast", instance.effectsVolume.Value);
            }
        }

        /// <summary>
        /// Unlike IsLocalState, this also requires the local body to be alive, so tension events
        /// after death make no sound.
        /// </summary>
        private static bool IsLocalComponent(Component component) {
            CharacterBody body = LocalBody();
            return body && component &&
                body.gameObject == component.gameObject &&
                body.healthComponent && body.healthComponent.alive;
        }

        private static void BeastReady(Component __instance) {
            if (IsLocalComponent(__instance)) {
                instance.combat.Play("BeastReady", instance.effectsVolume.Value);
            }
        }

        /// <summary>
        /// Exhausted falls to the default rank 2 in Play, so a higher-ranked line that is still
        /// playing can block it.
        /// </summary>
        private static void BeastExhausted(Component __instance) {
            if (!IsLocalComponent(__instance)) {
                return;
            }
            instance.combat.Play("UnleashEnd", instance.effectsVolume.Value);
            instance.Play(LocalBody(), "Exhausted");
        }

        private static void KickFlip(EntityState __instance) {
            Effect(__instance, "KickFlip");
        }

        private static void KickHit(EntityState __instance) {
            Effect(__instance, "KickHit");
        }

        private static void CounterVanish(EntityState __instance) {
            Effect(__instance, "KickCounterVanish");
        }

        private static void CounterDive(EntityState __instance) {
            Effect(__instance, "KickCounterDive");
        }

        private static void CounterSmash(EntityState __instance) {
            Effect(__instance, "KickCounterSmash");
        }

        private static void PunchHit(EntityState __instance) {
            // Base melee states also call OnHitEnemyAuthority for skills
            // and supers. Accept only Beast Combo itself (not the flip)
            // and avoid one sound for its two hitboxes.
            if (__instance.GetType() != instance.comboType ||
                    instance.lastPunchHit == __instance ||
                    !IsLocalState(__instance)) {
                return;
            }
            // Each activation is a new state object, so the next swing passes. ResetOwner clears
            // the reference.
            instance.lastPunchHit = __instance;
            instance.meleeEffects.Enqueue("PunchHit");
        }

        /// <summary>
        /// Null when the skill or its state machine is missing.
        /// </summary>
        private static EntityState CurrentState(GenericSkill skill) {
            return skill && skill.stateMachine ? skill.stateMachine.state
                : null;
        }

        /// <summary>
        /// Called each frame from Update. States are compared by reference, so a cue fires once per
        /// state entry. Example: going from charge straight to firing first stops the charge sound,
        /// then plays BeamFire and the BeamCannon line.
        /// </summary>
        private void ObserveGuardAndBeam(CharacterBody body) {
            SkillLocator skills = body.skillLocator;
            if (!skills) {
                return;
            }
            EntityState guard = CurrentState(skills.utility);
            if (guard != lastUtility) {
                lastUtility = guard;
                if (guard != null && guard.GetType() == guardType) {
                    combat.Play("GuardBlink", effectsVolume.Value);
                    Play(body, "Guard");
                }
            }

            EntityState beam = CurrentState(skills.special);
            if (beam == lastSpecial) {
                return;
            }
            // leaving the charge state ends its running charge sound
            if (lastSpecial != null && lastSpecial.GetType() == chargeType) {
                combat.StopCharge();
            }
            lastSpecial = beam;
            if (beam == null) {
                return;
            }
            if (beam.GetType() == chargeType) {
                combat.Play("BeamCharge", effectsVolume.Value);
                Play(body, "BeamStart");
            }
            if (beam.GetType() == firingType) {
                combat.Play("BeamFire", effectsVolume.Value);
                Play(body, "BeamCannon");
            }
        }

        /// <summary>
        /// For a non-local machine, a Beast Gohan body is passed to OtherPlayerState. This also
        /// happens when there is no local body, because other is then never equal to body.
        /// </summary>
        private static void StateChanged(EntityStateMachine __instance) {
            CharacterBody body = LocalBody();
            if (!body || body.gameObject !=
                    __instance.gameObject) {
                CharacterBody other = __instance
                    ? __instance.GetComponent<CharacterBody>() : null;
                if (other && other != body &&
                        other.baseNameToken == "VELBENIX_GOHAN_NAME") {
                    instance.OtherPlayerState(other, __instance);
                }
                return;
            }
            if (body.baseNameToken != "VELBENIX_GOHAN_NAME") {
                return;
            }
            SkillLocator skills = body.skillLocator;
            EntityState state = __instance.state;
            if (!skills || state == null) {
                return;
            }
            Type type = state.GetType();
            // Swing effects are queued here at activation. Impact effects come separately from the
            // hit hooks.
            if (IsActivation(skills.primary, __instance, type)) {
                instance.meleeEffects.Enqueue("PunchSwing");
                instance.Play(body, "Combo");
            } else if (IsActivation(skills.secondary, __instance, type) &&
                    type.Name != "SuperExplosiveRay") {
                instance.meleeEffects.Enqueue("KickSwing");
                instance.Play(body, "Kick");
            }
        }

        /// <summary>
        /// True only when the skill runs on this machine and the new state is exactly that skill's
        /// activation state type.
        /// </summary>
        private static bool IsActivation(GenericSkill skill,
                EntityStateMachine machine, Type type) {
            return skill && skill.stateMachine == machine &&
                skill.activationState.stateType == type;
        }

        /// <summary>
        /// The flying flag makes a repeated TakeOff without a landing a no-op, so the flight sound
        /// and line start only once.
        /// </summary>
        private static void TakeOff(Component __instance) {
            CharacterBody body = LocalBody();
            if (!body || body.gameObject != __instance.gameObject ||
                    !body.healthComponent || !body.healthComponent.alive) {
                return;
            }
            if (body != instance.owner) {
                instance.ResetOwner(body);
            }
            if (instance.flying) {
                return;
            }
            instance.flying = true;
            instance.combat.StartFlight(instance.effectsVolume.Value);
            instance.Play(body, "Flight");
        }

        private static void Landed(Component __instance) {
            // only the local owner's wind may stop; another body's landing
            // must not silence our sustained sound
            if (instance.owner &&
                    instance.owner.gameObject == __instance.gameObject) {
                instance.StopWind();
            }
        }
        /// <summary>
        /// Safe to call repeatedly. Only the first call after a takeoff stops the flight sound.
        /// </summary>
        private void StopWind() {
            if (!flying) {
                return;
            }
            flying = false;
            combat?.StopFlight();
        }
        /// <summary>
        /// Returns true when events for this body should be voiced. Switching to a new tracked body
        /// resets the per-owner state first. Example: once the local body is gone, a late server
        /// report can still be voiced only if it is about the previous owner.
        /// </summary>
        private bool Track(CharacterBody body) {
            if (!voicesEnabled.Value || !body ||
                    body.baseNameToken != "VELBENIX_GOHAN_NAME") {
                return false;
            }
            // only the local body, or the last owner when there is none
            CharacterBody local = LocalBody();
            if (local ? body != local : body != owner) {
                return false;
            }
            if (body != owner) {
                ResetOwner(body);
            }
            return true;
        }

        /// <summary>
        /// Runs only where the server runs, for every victim, so Track does the filtering. A report
        /// that arrives after death goes to Die instead.
        /// </summary>
        private void ServerHit(DamageReport report) {
            CharacterBody body = report.victimBody;
            if (!Track(body) || !report.victim) {
                return;
            }
            HealthComponent health = report.victim;
            if (!health.alive) {
                Die();
                return;
            }
            // Shield drains first, so compare the combined value.
            float lost = report.combinedHealthBeforeDamage -
                health.combinedHealth;
            // Example: 500 before the hit, 200 after and 350 damage dealt gives lost 300 and chunk
            // 300. The smaller value is passed to DamageReaction.IsChunk with the maximum and the
            // HeavyHitPercent setting, then reaction.Hurt decides whether a grunt may play now.
            float chunk = Math.Min(report.damageDealt, lost);
            if (DamageReaction.IsChunk(chunk, health.fullCombinedHealth,
                    hurtPercent.Value) && reaction.Hurt(Time.realtimeSinceStartup)) {
                Play(body, "Hurt");
            }
        }

        /// <summary>
        /// Pure clients only. A large hit is only noted here; the grunt itself comes from
        /// reaction.Observe in Update.
        /// </summary>
        private void ClientHit(DamageDealtMessage msg) {
            if (NetworkServer.active || !msg.victim) {
                return;
            }
            CharacterBody body = LocalBody();
            if (!body || msg.victim != body.gameObject ||
                    !Track(body) || !body.healthComponent) {
                return;
            }
            if (DamageReaction.IsChunk(msg.damage,
                    body.healthComponent.fullCombinedHealth,
                    hurtPercent.Value)) {
                reaction.NoteLargeHit(Time.realtimeSinceStartup);
            }
        }

        private static void DeathStarted(CharacterBody __instance) {
            if (instance.Track(__instance)) {
                instance.Die();
            }
        }

        /// <summary>
        /// reaction.Die decides whether the death line starts. StartClip is called directly with
        /// rank 10, above every Play rank, so no busy check applies.
        /// </summary>
        private void Die() {
            StopWind();
            combat?.StopCharge();
            if (reaction.Die()) {
                StartClip("Death", 10);
            }
        }

        private void Update() {
            if (instance != this) {
                return;
            }
            // A time scale of zero counts as paused. Audio is paused once on each edge, and no
            // other per-frame work runs while paused.
            bool paused = Time.timeScale <= 0f;
            if (paused != gamePaused) {
                gamePaused = paused;
                combat?.SetPaused(paused);
                voiceOut.SetPaused(paused);
            }
            if (gamePaused) {
                return;
            }
            voiceOut.Collect(false);
            combat?.Update();
            // While the select screen is up, only selection is tracked and the flight sound is
            // cut; body logic waits.
            if (selectionScreen && selectionScreen.isActiveAndEnabled) {
                StopWind();
                UpdateSelection();
                return;
            }
            CharacterBody body = LocalBody();
            // Also resets when the body is gone but a cue other than Death is still current, which
            // cuts that line. A death line is left to finish.
            if (owner != body ||
                    (!body && current != null && current != "Death")) {
                ResetOwner(body);
            }
            if (body && body.baseNameToken == "VELBENIX_GOHAN_NAME" &&
                    body.healthComponent && body.healthComponent.alive) {
                // The queue plays and empties in order, all in one frame.
                while (meleeEffects.Count > 0) {
                    combat.Play(meleeEffects.Dequeue(), effectsVolume.Value);
                }
                ObserveGuardAndBeam(body);
            } else {
                // nothing to honor a swing for: don't let one queue up into
                // a ghost sound for the next character we look at
                meleeEffects.Clear();
                StopWind();
            }
            // StopClip returns early when nothing is current, so calling it every frame here costs
            // little.
            if (!voicesEnabled.Value) {
                StopClip();
                return;
            }
            if (!body || body.baseNameToken != "VELBENIX_GOHAN_NAME" ||
                    !body.healthComponent) {
                return;
            }
            HealthComponent health = body.healthComponent;
            if (!health.alive) {
                Die();
                return;
            }
            if (reaction.Dead) {
                return;
            }
            CharacterMotor motor = body.characterMotor;
            if (motor) {
                int jumps = motor.jumpCount;
                // Only a rise in jump count while airborne and not flying counts. Play then adds a
                // one-in-five chance and a 12-second spacing.
                if (jumps > lastJumpCount && !motor.isGrounded && !flying) {
                    Play(body, "Jump");
                }
                lastJumpCount = jumps;
            }
            // On a host, ServerHit already handles hurt grunts, so this health watch runs only on
            // clients.
            if (!NetworkServer.active &&
                    reaction.Observe(health.combinedHealth,
                        health.fullCombinedHealth, hurtPercent.Value,
                        Time.realtimeSinceStartup)) {
                Play(body, "Hurt");
            }

            if (counterIndex == (BuffIndex)(-1)) {
                counterIndex = BuffCatalog.FindBuffIndex(
                    "GohanGuardCountered");
            }
            if (awakenIndex == (BuffIndex)(-1)) {
                awakenIndex = BuffCatalog.FindBuffIndex("GohanAwakened");
            }
            bool awakening = awakenIndex != (BuffIndex)(-1) &&
                body.HasBuff(awakenIndex);
            bool countered = counterIndex != (BuffIndex)(-1) &&
                body.HasBuff(counterIndex);
            // Both buffs are edge-triggered: the cue plays only on the frame the buff appears, not
            // while it lasts.
            if (countered && !counter) {
                Play(body, "Counter");
            }
            if (awakening && !awakened) {
                Play(body, "Awakening");
                combat.Play("AwakenBurst", effectsVolume.Value);
            }
            counter = countered;
            awakened = awakening;
        }

        /// <summary>
        /// The body may be null. Every per-body flag, reference and counter goes back to its start
        /// value.
        /// </summary>
        private void ResetOwner(CharacterBody body) {
            // Let a death line finish once the body is gone.
            if (body || current != "Death") {
                StopClip();
            }
            reaction = new DamageReaction();
            StopWind();
            combat?.StopCharge();
            lastPunchHit = lastUtility = lastSpecial = null;
            lastJumpCount = 0;
            nextJumpGrunt = 0f;
            owner = body;
            counter = awakened = false;
        }

        /// <summary>
        /// Ranks run from 1, for frequent grunts, to 5, for super lines. Example: a Kick (rank 2)
        /// 0.5 s into a Combo (rank 1, busy for 0.8 s) plays, but a Combo during a Kick returns.
        /// Rank 5 always cuts in. Any cue not listed gets rank 2.
        /// </summary>
        private void Play(CharacterBody body, string cue) {
            if (!voicesEnabled.Value) {
                return;
            }
            if (body != owner) {
                ResetOwner(body);
            }
            if (reaction.Dead) {
                return;
            }
            int rank = cue == "Combo" || cue == "Jump" || cue == "Flight"
                ? 1
                : cue == "BeamGame" || cue == "BeamStart" ||
                        cue == "BeamCannon" || cue == "Finisher"
                    ? 5
                    : cue.StartsWith("Transform") ? 5
                    : cue.StartsWith("SuperBeam") ? 5
                    : cue == "Unleash" || cue == "ExplosiveRay" ||
                            cue.StartsWith("RayLine") ? 4
                    : cue == "Counter" ? 4
                    : cue == "Awakening" || cue == "Hurt" ? 3 : 2;
            float now = Time.realtimeSinceStartup;
            // A cue is blocked only while the current one is busy and outranks it or matches its
            // rank.
            if (now < busyUntil && rank <= priority &&
                    rank != 5) {
                // A jump grunt may give way to the flight line.
                if (priority != 1 || cue != "Flight" || current != "Jump") {
                    return;
                }
            }
            // primaryTiming can hold back a Combo even when nothing else is playing. Played
            // records the time after a success.
            if (cue == "Combo" && !primaryTiming.Ready(now)) {
                return;
            }
            if (cue == "Jump") {
                if (now < nextJumpGrunt || voiceRandom.Next(5) != 0) {
                    return;
                }
            }
            if (!StartClip(cue, rank)) {
                return;
            }
            // The spacing timers move only after StartClip succeeds, so a missing clip does not
            // use up the cooldown.
            if (cue == "Jump") {
                nextJumpGrunt = now + 12f;
            }
            if (cue == "Combo") {
                primaryTiming.Played(now, voiceRandom);
            }
        }

        /// <summary>
        /// Cues with a pool draw one of their clip names. Any other cue is itself the file's base
        /// name under root.
        /// </summary>
        private string ResolveClip(string cue) {
            if (cue == "Combo") {
                return grunts.Draw(voiceRandom);
            }
            if (cue == "Jump") {
                return jumps.Draw(voiceRandom);
            }
            if (cue == "Select") {
                return selectLines.Draw(voiceRandom);
            }
            if (cue == "Unleash") {
                return unleashLines.Draw(voiceRandom);
            }
            if (cue == "Kick") {
                return kickLines.Draw(voiceRandom);
            }
            if (cue == "Finisher") {
                return finisherLines.Draw(voiceRandom);
            }
            if (cue == "Hurt") {
                return hurtLines.Draw(voiceRandom);
            }
            return cue;
        }

        // Co-op only: scale a shared effect by our setting and its distance.
        // 0 means this client never plays it.
        private int OtherVolume(CharacterBody other, int baseVolume) {
            int pct = otherPlayersPercent != null
                ? otherPlayersPercent.Value : 35;
            if (pct <= 0 || baseVolume <= 0 || !other) {
                return 0;
            }
            CharacterBody local = LocalBody();
            // The distance is measured from the local body, else from the main camera. With
            // neither, it falls back to the other body itself, which gives distance 0 and full
            // volume.
            float distance = Vector3.Distance(
                local ? local.corePosition
                    : Camera.main ? Camera.main.transform.position
                        : other.corePosition,
                other.corePosition);
            // Example: effects 26, share 35 and distance 37.5 give a fade of 0.5, so 26 × 0.35 ×
            // 0.5 = 4.55, rounded to 5 and then cut to the even 4. Distances up to 15 clamp to a
            // fade of 1, and 60 or more gives 0.
            float fade = Mathf.Clamp01((45f - (distance - 15f)) / 45f);
            // rounded to an even volume
            return Mathf.RoundToInt(baseVolume * pct / 100f * fade) / 2 * 2;
        }

        // A Beast Gohan of another player in this co-op session. Its attack
        // and impact sounds play at a share of yours, full within 15 units
        // and gone by 60, and its voice lines are limited per player.
        // voiceChance thins out voicing; move effects always play.
        private void OtherPlayerSound(CharacterBody other, string effect,
                string voiceCue, float voiceChance = 1f) {
            if (gamePaused || combat == null) {
                return;
            }
            // The move effect ignores the voice limits below. Only its distance-scaled volume can
            // silence it.
            if (effect != null) {
                combat.PlayOther(effect, null, OtherVolume(other, effectsVolume.Value));
            }
            if (voiceCue == null || !voicesEnabled.Value || gain == 0) {
                return;
            }
            // one voice line per player at a time
            float now = Time.realtimeSinceStartup;
            float free;
            if (otherVoiceBusy.TryGetValue(other, out free) && now < free) {
                return;
            }
            // The chance roll comes after the busy check, so a skipped line leaves the player's
            // voice free.
            if (voiceChance < 1f && voiceRandom.NextDouble() > voiceChance) {
                return;
            }
            int volume = OtherVolume(other, gain);
            if (volume <= 0) {
                return;
            }
            if (otherVoiceBusy.Count > 16) {
                otherVoiceBusy.Clear();   // players left without on_destroy
            }
            combat.PlayOther(ResolveClip(voiceCue), root, volume);
            // Combo keeps the player busy a little longer, 1.6 s instead of 1.2 s, which further
            // thins frequent grunts.
            otherVoiceBusy[other] = now +
                (voiceCue == "Combo" ? 1.6f : 1.2f);
        }

        // Another player's moveset, from its synced skill state
        private void OtherPlayerState(CharacterBody other,
                EntityStateMachine machine) {
            EntityState state = machine.state;
            SkillLocator skills = other.skillLocator;
            if (state == null || !skills) {
                return;
            }
            Type type = state.GetType();
            // The first match wins, and the skill activations are checked before the named state
            // types.
            if (IsActivation(skills.primary, machine, type)) {
                // the frequent combo grunt only voices now and then
                OtherPlayerSound(other, "PunchSwing", "Combo", 0.35f);
            } else if (IsActivation(skills.secondary, machine, type) &&
                    type.Name != "SuperExplosiveRay") {
                OtherPlayerSound(other, "KickSwing", "Kick");
            } else if (type == guardType) {
                OtherPlayerSound(other, "GuardBlink", "Guard");
            } else if (type == chargeType) {
                OtherPlayerSound(other, "BeamCharge", "BeamStart");
            } else if (type == firingType) {
                OtherPlayerSound(other, "BeamFire", "BeamCannon");
            } else if (type.Name == "BeastKickFlip") {
                OtherPlayerSound(other, "KickFlip", null);
            } else if (type.Name == "BeastGuardCounter") {
                OtherPlayerSound(other, "KickCounterVanish", "Counter");
            } else if (type.Name == "BeastUnleash") {
                OtherPlayerSound(other, "UnleashBurst", "Unleash");
            } else if (type.Name == "BeastFinisher") {
                OtherPlayerSound(other, "FinisherCutIn", "Finisher");
            }
        }

        /// <summary>
        /// Does not check the busy window; Play, Die and MenuLanded decide that. A missing file is
        /// raised as an exception so it shares the catch path. The warning is logged once per cue,
        /// and the caller gets false.
        /// </summary>
        private bool StartClip(string cue, int rank) {
            if (gain == 0) {
                return false;
            }
            string clip = ResolveClip(cue);
            string file = Path.Combine(root, clip + ".wav");
            try {
                if (!File.Exists(file)) {
                    throw new FileNotFoundException("Missing voice clip",
                        file);
                }
                voiceOut.Collect(true);
                voiceOut.Play(clip, root, gain);
            } catch (Exception error) {
                if (warnings.Add(cue)) {
                    Logger.LogWarning("Could not play " + file + ": " +
                        error.Message);
                }
                return false;
            }
            // Only a successful start changes current, priority and the busy time.
            current = cue;
            if (firstPlayback.Add(cue)) {
                Logger.LogInfo("Started Gohan voice: " + cue);
            }
            priority = rank;
            // Durations roughly bound each line. Example: SuperBeamCannon holds off lower ranks
            // for 5.8 s. Any cue not listed gets 1.2 s.
            busyUntil = Time.realtimeSinceStartup +
                (cue == "Combo" ? .80f
                    : cue == "Counter" ? 1.42f
                    : cue == "BeamGame" ? 2.62f
                    : cue == "BeamStart" ? 1.41f
                    : cue == "BeamCannon" ? 1.21f
                    : cue == "Kick" ? 1.06f
                    : cue == "SuperBeam1" ? 1.45f
                    : cue == "SuperBeam2" ? 1.70f
                    : cue == "SuperBeamCannon" ? 5.80f
                    : cue == "ExplosiveRay" ? 1.30f
                    : cue.StartsWith("RayLine") ? 1.6f
                    : cue == "Unleash" ? 2.20f
                    : cue == "Finisher" ? 1.40f
                    : cue == "Exhausted" ? 2.60f : 1.20f);
            return true;
        }

        /// <summary>
        /// Resetting busyUntil lets the next cue of any rank play at once.
        /// </summary>
        private void StopClip() {
            if (current == null) {
                return;
            }
            voiceOut.Collect(true);
            current = null;
            busyUntil = 0f;
        }

        /// <summary>
        /// Only the object that owns instance tears down. Events and patches are removed before the
        /// sound objects are stopped and disposed.
        /// </summary>
        private void OnDestroy() {
            if (instance != this) {
                return;
            }
            voiceOut.Collect(true);
            GlobalEventManager.onServerDamageDealt -= ServerHit;
            GlobalEventManager.onClientDamageNotified -= ClientHit;
            harmony?.UnpatchSelf();
            StopWind();
            combat?.Dispose();
            StopClip();
            if (mixDirectory != null && Directory.Exists(mixDirectory)) {
                try {
                    // The outgoing clip may still hold a file handle.
                    Directory.Delete(mixDirectory, true);
                } catch (IOException error) {
                    Logger.LogDebug(error.Message);
                } catch (UnauthorizedAccessException error) {
                    Logger.LogDebug(error.Message);
                }
            }
            // Clearing the field makes later calls to static hooks see no instance.
            instance = null;
        }
    }
}
