/*
 * Lets other players hear and see a networked player's Gohan. Harmony patches on the voice
 * plugin's clip methods and on the character's animation driver turn local audio events and
 * animator poses into Packet messages. Awake installs the patches, and Update keeps a server
 * handler and a client handler registered under one message id as sessions start and stop. A
 * client sends cues and poses to the server; Relay checks that the sending connection owns the
 * body and forwards the packet to every other ready connection. Receive then hands it to a
 * RemoteTrack on that body, which also answers the patched aura components' flight checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace GohanCoop
{
    [BepInPlugin("com.velbenix.BeastGohanCoop", "Beast Gohan Multiplayer", "1.0.1")]
    [BepInDependency("com.velbenix.BeastGohanVoice", BepInDependency.DependencyFlags.HardDependency)]
    public class Coop : BaseUnityPlugin
    {
        internal static Coop Mod;
        internal static string Folder;
        /// <summary>
        /// Packet kinds: 0 is a pose, 1 to 48 index Clips, and the two values above the clip range
        /// stop the charge sound or the current voice line.
        /// </summary>
        internal const byte Pose = 0, StopCharge = 250, StopVoice = 251;
        /// <summary>
        /// Custom network message id shared by the server relay and the client receiver.
        /// </summary>
        private const short MessageId = 27561;
        internal static ConfigEntry<int> VoiceVolume, EffectsVolume;
        internal static ConfigEntry<bool> Enabled;
        private static NetworkClient client;
        /// <summary>
        /// Tracks whether Relay is registered on the current server; it is reset when the server
        /// stops so that a new session registers again.
        /// </summary>
        private static bool serverRegistered;
        private static Harmony patch;
        internal static MethodInfo FlightGetter;
        /// <summary>
        /// The index in this array is the packet kind, so both ends must agree on the order; slot 0
        /// is empty because kind 0 means a pose. Entries before FirstEffect are voice lines and the
        /// rest are combat effects.
        /// </summary>
        internal static readonly string[] Clips =
        {
            "", "Awakening", "BeamCannon", "BeamGame", "BeamStart", "Combo", "Combo2", "Combo3", "Combo4", "Combo5", "Combo6", "Counter", "Death", "Exhausted",
            "Finisher", "Finisher2", "Flight", "Guard", "Hurt", "Hurt2", "Hurt3", "Intro", "Kick", "Kick2", "Kick3", "Kick4", "Unleash", "Unleash2",
            "AwakenBurst", "BeamCharge", "BeamFire", "BeastReady", "FinisherBlast", "FinisherCutIn", "GuardBlink", "KickCounterDive", "KickCounterSmash",
            "KickCounterVanish", "KickFlip", "KickHit", "KickSwing", "PunchHit1", "PunchHit2", "PunchHit3", "PunchSwing1", "PunchSwing2", "PunchSwing3",
            "UnleashBurst", "UnleashEnd"
        };
        /// <summary>
        /// Evaluates to 28; Accept routes lower kinds to the voice output and plays them from the
        /// Voices folder.
        /// </summary>
        internal static readonly int FirstEffect = Array.IndexOf(Clips, "AwakenBurst");

        private void Awake()
        {
            Mod = this;
            // The voice plugin is a hard dependency, so its entry is present; Folder is later
            // combined with Voices or Effects when remote clips are played.
            var audio = Chainloader.PluginInfos["com.velbenix.BeastGohanVoice"];
            Folder = Path.GetDirectoryName(audio.Location);
            // Volume and enable settings are borrowed from the voice plugin's config; if an entry
            // is missing, the field stays null and RemoteTrack.Play falls back to defaults.
            audio.Instance.Config.TryGetEntry("Playback", "VoiceVolumePercent", out VoiceVolume);
            audio.Instance.Config.TryGetEntry("Playback", "CombatEffectsVolumePercent", out EffectsVolume);
            audio.Instance.Config.TryGetEntry("Playback", "Enabled", out Enabled);
            patch = new Harmony("com.velbenix.BeastGohanCoop");
            var coreAssembly = audio.Instance.GetType().Assembly;
            Type voice = audio.Instance.GetType();
            Type combat = coreAssembly.GetType("BeastGohanVoice.CombatAudio", true);
            foreach (Type type in new[] { voice, combat })
            {
                // The voice class's StartClip and CombatAudio's Play both get the CaptureClip
                // transpiler, so every clip either one starts is also cued to the network.
                patch.Patch(AccessTools.Method(type, type == voice ? "StartClip" : "Play"), transpiler: new HarmonyMethod(typeof(Coop), "CaptureClip"));
            }
            // Postfixes: a charge stop and a voice stop each send their own stop kind.
            Hook(combat, "StopCharge", "ChargeStopped");
            patch.Patch(AccessTools.Method(voice, "StopClip"), new HarmonyMethod(typeof(Coop), "VoiceStopped"));
            Assembly mod = Chainloader.PluginInfos["com.velbenix.BeastGohan"].Instance.GetType().Assembly;
            // The animation driver's LateUpdate postfix both sends local poses and applies remote
            // ones.
            Hook(mod.GetType("EvriNia.Survivors.Gohan.Components.GohanAnimationDriver", true), "LateUpdate", "Animate");
            // Kept so AuraFlightReads can find calls to the isFlying getter, and so RemoteTrack
            // can read it on the local body.
            FlightGetter = AccessTools.PropertyGetter(mod.GetType("EvriNia.Survivors.Gohan.Components.GohanFlightController", true), "isFlying");
            // Both aura components have their isFlying reads rerouted through AuraFlying.
            foreach (var (component, method) in new[] { ("GohanKiAura", "Update"), ("GohanSZAura", "LateUpdate") })
            {
                patch.Patch(AccessTools.Method(mod.GetType("EvriNia.Survivors.Gohan.Components." + component, true), method), transpiler: new HarmonyMethod(typeof(Coop), "AuraFlightReads"));
            }
        }

        /// <summary>
        /// After each call to the isFlying getter the bool is on the stack; pushing this and
        /// calling AuraFlying(bool, Component) replaces it with the remote value when one applies.
        /// All other instructions pass through untouched.
        /// </summary>
        private static IEnumerable<CodeInstruction> AuraFlightReads(IEnumerable<CodeInstruction> input)
        {
            foreach (CodeInstruction instruction in input)
            {
                yield return instruction;
                if (instruction.Calls(FlightGetter))
                {
                    yield return new CodeInstruction(OpCodes.Ldarg_0);
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(Coop), "AuraFlying"));
                }
            }
        }

        /// <summary>
        /// Returns the original flight flag unless the aura sits under a RemoteTrack holding a pose
        /// from the last second; in that case the sender's flying bit wins.
        /// </summary>
        private static bool AuraFlying(bool original, Component aura)
        {
            var track = aura.GetComponentInParent<RemoteTrack>();
            if (!track || !track.HasRecentPose)
            {
                return original;
            }
            return track.RemoteFlying;
        }

        private static void Hook(Type type, string name, string callback)
        {
            patch.Patch(AccessTools.Method(type, name), postfix: new HarmonyMethod(typeof(Coop), callback));
        }

        /// <summary>
        /// Inserts a call right after the first stloc.0, passing local 0 to SendClip, so it relies
        /// on the patched method storing the clip name in local 0. If there is no stloc.0, patching
        /// fails with an exception instead of running unpatched.
        /// </summary>
        private static IEnumerable<CodeInstruction> CaptureClip(IEnumerable<CodeInstruction> input)
        {
            bool found = false;
            foreach (CodeInstruction item in input)
            {
                yield return item;
                if (!found && item.opcode == OpCodes.Stloc_0)
                {
                    found = true;
                    yield return new CodeInstruction(OpCodes.Ldloc_0);
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(Coop), "SendClip"));
                }
            }
            if (!found)
            {
                throw new InvalidOperationException("Gohan audio method layout differs from 1.1.6");
            }
        }

        private static void SendClip(string clip)
        {
            int index = Array.IndexOf(Clips, clip);
            // Index 0 (the empty name) and -1 (an unknown name) are not sent, which keeps kind 0
            // reserved for poses.
            if (index > 0)
            {
                Cue((byte)index);
            }
        }

        private static void ChargeStopped()
        {
            Cue(StopCharge);
        }

        /// <summary>
        /// Harmony fills ___current from the instance field named current; a null value sends
        /// nothing.
        /// </summary>
        private static void VoiceStopped(string ___current)
        {
            if (___current != null)
            {
                Cue(StopVoice);
            }
        }

        /// <summary>
        /// The first local user's body, or null when there is none.
        /// </summary>
        internal static RoR2.CharacterBody Local()
        {
            return RoR2.LocalUserManager.GetFirstLocalUser()?.cachedBody;
        }

        private static void Cue(byte code)
        {
            var body = Local();
            // Only cues from a local body with the Gohan name token are sent; other survivors
            // trigger nothing.
            if (body && body.baseNameToken == "VELBENIX_GOHAN_NAME")
            {
                Send(new Packet { id = body.netId, kind = code });
            }
        }

        internal static void Send(Packet p)
        {
            // Nothing is sent without a connected client and a ready scene, or while in single
            // player.
            if (client != null && client.isConnected && ClientScene.ready && !RoR2Application.isInSinglePlayer)
            {
                client.Send(MessageId, p);
            }
        }

        /// <summary>
        /// Polls every frame so the handlers follow sessions that start or end at any time.
        /// </summary>
        private void Update()
        {
            if (!NetworkServer.active)
            {
                serverRegistered = false;
            }
            else if (!serverRegistered)
            {
                NetworkServer.RegisterHandler(MessageId, Relay);
                serverRegistered = true;
            }
            var manager = NetworkManager.singleton;
            var active = manager ? manager.client : null;
            // When NetworkManager swaps or drops its client, the new one gets Receive registered;
            // a null client simply stops sending.
            if (client != active)
            {
                client = active;
                if (client != null)
                {
                    client.RegisterHandler(MessageId, Receive);
                }
            }
        }

        /// <summary>
        /// Server side: forwards a packet only when it passes the ownership and range checks.
        /// </summary>
        private static void Relay(NetworkMessage m)
        {
            Packet p = m.ReadMessage<Packet>();
            var owner = NetworkServer.FindLocalObject(p.id);
            var body = owner ? owner.GetComponent<CharacterBody>() : null;
            // The id must resolve on the server to a Gohan body that has a master.
            if (!body || body.baseNameToken != "VELBENIX_GOHAN_NAME" || !body.master)
            {
                return;
            }
            var user = body.master.playerCharacterMasterController?.networkUser;
            // The sending connection must belong to that body's player, so one client cannot speak
            // for another's body; Valid rejects unknown kinds and out-of-range pose values.
            if (!user || user.connectionToClient != m.conn || !p.Valid())
            {
                return;
            }
            foreach (var connection in NetworkServer.connections)
            {
                // The sender is skipped because it already played the sound or pose locally.
                if (connection != null && connection != m.conn && connection.isReady)
                {
                    connection.Send(MessageId, p);
                }
            }
        }

        /// <summary>
        /// Client side: applies a relayed packet to the matching body.
        /// </summary>
        private static void Receive(NetworkMessage m)
        {
            Packet p = m.ReadMessage<Packet>();
            var owner = ClientScene.FindLocalObject(p.id);
            if (!owner || !p.Valid())
            {
                return;
            }
            var body = owner.GetComponent<CharacterBody>();
            // Packets about the local body are ignored, and a RemoteTrack is added on first use.
            if (!body || body == Local() || body.baseNameToken != "VELBENIX_GOHAN_NAME")
            {
                return;
            }
            (owner.GetComponent<RemoteTrack>() ?? owner.AddComponent<RemoteTrack>()).Accept(p);
        }

        /// <summary>
        /// Postfix on the animation driver's LateUpdate; Harmony supplies the driver's animator,
        /// body and flight fields.
        /// </summary>
        private static void Animate(Component __instance, Animator ___animator, CharacterBody ___body, Component ___flight)
        {
            // No RemoteTrack is created or driven in single player or without a client.
            if (!___animator || !___body || !___animator.isActiveAndEnabled || client == null || RoR2Application.isInSinglePlayer)
            {
                return;
            }
            (___body.GetComponent<RemoteTrack>() ?? ___body.gameObject.AddComponent<RemoteTrack>()).Animate(___animator, ___body, ___flight);
        }
    }
}
