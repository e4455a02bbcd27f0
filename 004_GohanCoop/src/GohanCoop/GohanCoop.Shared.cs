/*
 * Defines the network message and the per-body component that turns it into sound and animation.
 * On the local player's Gohan, RemoteTrack.Animate samples animator bools, floats and two layer
 * states about every 0.08 seconds and sends them; on other players' bodies it replays the latest
 * pose received. Accept stores poses and plays clip cues through four MeleeOutput instances: voice
 * lines, combat effects, the beam charge and a looping flight wind. Poses older than one second
 * stop being applied and end the wind loop.
 */
using System;
using System.Collections.Generic;
using BeastGohanVoice;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace GohanCoop
{
    /// <summary>
    /// Wire format: id and kind always; a pose also carries flags, seven floats, then two pairs of
    /// state hash and time. Other kinds carry nothing else.
    /// </summary>
    public class Packet : MessageBase
    {
        public NetworkInstanceId id;
        public byte kind, flags;
        public float[] values;
        public int[] states;
        public float[] times;
        public bool Valid()
        {
            // Non-pose kinds need only be a Clips index or one of the two stop codes; values and
            // times are null for them and are never read.
            if (kind != Coop.Pose)
            {
                return kind < Coop.Clips.Length || kind == Coop.StopCharge || kind == Coop.StopVoice;
            }
            // A single NaN or infinite value, a float beyond ±10000, or a time beyond ±1000000
            // rejects the whole packet.
            foreach (float value in values)
            {
                if (float.IsNaN(value) || Math.Abs(value) > 10000f) return false;
            }
            foreach (float time in times)
            {
                if (float.IsNaN(time) || Math.Abs(time) > 1000000f) return false;
            }
            return true;
        }
        public override void Serialize(NetworkWriter w)
        {
            w.Write(id);
            w.Write(kind);
            // Serialize writes as many entries as the arrays hold, while Deserialize reads fixed
            // counts, so a pose must carry FloatNames.Length values and two states and times, as
            // Animate builds it.
            if (kind != Coop.Pose) return;
            w.Write(flags);
            foreach (float value in values) w.Write(value);
            for (int i = 0; i < states.Length; i++)
            {
                w.Write(states[i]);
                w.Write(times[i]);
            }
        }
        public override void Deserialize(NetworkReader r)
        {
            id = r.ReadNetworkId();
            kind = r.ReadByte();
            if (kind != Coop.Pose) return;
            flags = r.ReadByte();
            // The reader allocates the arrays to the fixed pose layout rather than trusting any
            // length from the wire.
            values = new float[RemoteTrack.FloatNames.Length];
            for (int i = 0; i < values.Length; i++) values[i] = r.ReadSingle();
            states = new int[2];
            times = new float[2];
            for (int i = 0; i < 2; i++)
            {
                states[i] = r.ReadInt32();
                times[i] = r.ReadSingle();
            }
        }
    }

    public class RemoteTrack : MonoBehaviour
    {
        /// <summary>
        /// The order fixes each float's position in Packet.values.
        /// </summary>
        internal static readonly string[] FloatNames =
        {
            "groundSpeed", "groundPlayback", "upSpeed", "flyUp", "flyForward", "Slash.playbackRate", "Menu.playbackRate"
        };
        /// <summary>
        /// Bit i of Packet.flags holds BoolNames[i]; bit 2 (value 4) is the flying flag, which the
        /// flight controller overwrites when there is one.
        /// </summary>
        private static readonly string[] BoolNames = { "isMoving", "isGrounded", "isFlying" };
        /// <summary>
        /// Names of the parameters present on the current animator, so missing ones are neither
        /// read nor written.
        /// </summary>
        private readonly HashSet<string> parameters = new HashSet<string>();
        /// <summary>
        /// Separate outputs let one stream be stopped without cutting off the others, and each
        /// opens its own waveOut handles.
        /// </summary>
        private readonly MeleeOutput voice = new MeleeOutput(), fx = new MeleeOutput(), wind = new MeleeOutput(), charge = new MeleeOutput();
        private Animator animator;
        private int[] layers;
        /// <summary>
        /// received is the unscaled time latest arrived; pending marks a pose whose layer states
        /// have not been applied yet; looping tracks whether the wind loop is playing.
        /// </summary>
        private Packet latest;
        private bool pending;
        private bool looping;
        private float nextSend;
        private float received;

        /// <summary>
        /// True for a pose received within the last second.
        /// </summary>
        internal bool HasRecentPose => latest != null && Time.unscaledTime - received <= 1f;

        /// <summary>
        /// Only valid after a pose has arrived, which is why AuraFlying checks HasRecentPose first.
        /// </summary>
        internal bool RemoteFlying => (latest.flags & 4) != 0;

        internal void Animate(Animator a, CharacterBody b, Component flight)
        {
            // Parameter names and the two override layer indices are cached per animator;
            // GetLayerIndex gives -1 for a missing layer, which is skipped below.
            if (animator != a)
            {
                animator = a;
                parameters.Clear();
                foreach (AnimatorControllerParameter parameter in a.parameters) parameters.Add(parameter.name);
                layers = new[] { a.GetLayerIndex("Gesture, Override"), a.GetLayerIndex("FullBody, Override") };
            }
            if (b == Coop.Local())
            {
                // Throttles sends to one per 0.08 seconds, about 12 per second.
                if (Time.unscaledTime < nextSend) return;
                nextSend = Time.unscaledTime + .08f;
                Packet sent = new Packet { id = b.netId, values = new float[FloatNames.Length], states = new int[2], times = new float[2] };
                for (int i = 0; i < BoolNames.Length; i++)
                {
                    if (parameters.Contains(BoolNames[i]) && a.GetBool(BoolNames[i])) sent.flags |= (byte)(1 << i);
                }
                if (flight)
                {
                    bool flying = (bool)Coop.FlightGetter.Invoke(flight, null);
                    // The controller's isFlying replaces whatever the animator's isFlying bool put
                    // in bit 2.
                    sent.flags = (byte)((sent.flags & ~4) | (flying ? 4 : 0));
                }
                for (int i = 0; i < FloatNames.Length; i++)
                {
                    if (parameters.Contains(FloatNames[i])) sent.values[i] = a.GetFloat(FloatNames[i]);
                }
                for (int i = 0; i < 2; i++)
                {
                    // During a transition, State reports the target state, so the receiver is
                    // steered to where the sender is heading.
                    if (layers[i] < 0) continue;
                    AnimatorStateInfo state = State(a, layers[i]);
                    sent.states[i] = state.fullPathHash;
                    sent.times[i] = state.normalizedTime;
                }
                Coop.Send(sent);
                return;
            }
            // Remote side: nothing is applied without a pose from the last second.
            if (latest == null || Time.unscaledTime - received > 1f) return;
            for (int i = 0; i < BoolNames.Length; i++)
            {
                if (parameters.Contains(BoolNames[i])) a.SetBool(BoolNames[i], (latest.flags & (1 << i)) != 0);
            }
            for (int i = 0; i < FloatNames.Length; i++)
            {
                if (parameters.Contains(FloatNames[i])) a.SetFloat(FloatNames[i], latest.values[i]);
            }
            // Bools and floats are set every frame, but layer states are synced at most once per
            // received packet.
            if (!pending) return;
            pending = false;
            for (int i = 0; i < 2; i++)
            {
                // Skips absent layers, hash 0 from a layer the sender lacked, and states the local
                // animator does not have.
                if (layers[i] < 0 || latest.states[i] == 0 || !a.HasState(layers[i], latest.states[i])) continue;
                AnimatorStateInfo local = State(a, layers[i]);
                // Crossfades when the state differs, or when a non-looping state is more than 0.45
                // of its length apart: local 0.2 against remote 0.8 differs by 0.6 and jumps to
                // 0.8, while 0.5 against 0.8 is left alone.
                if (local.fullPathHash != latest.states[i] || !local.loop && Mathf.Abs(Mathf.Clamp01(local.normalizedTime) - Mathf.Clamp01(latest.times[i])) > .45f)
                {
                    a.CrossFade(latest.states[i], .07f, layers[i], latest.times[i]);
                }
            }
        }

        private static AnimatorStateInfo State(Animator a, int layer)
        {
            return a.IsInTransition(layer) ? a.GetNextAnimatorStateInfo(layer) : a.GetCurrentAnimatorStateInfo(layer);
        }

        internal void Accept(Packet p)
        {
            if (p.kind == Coop.Pose)
            {
                latest = p;
                received = Time.unscaledTime;
                pending = true;
                bool flying = (p.flags & 4) != 0;
                // The wind starts when the flying bit turns on and is reset when it turns off;
                // repeated poses with the same bit change nothing.
                if (looping != flying)
                {
                    looping = flying;
                    if (flying)
                    {
                        Play(wind, "FlightWind", false, true);
                        return;
                    }
                    wind.Collect(true);
                }
                return;
            }
            if (p.kind == Coop.StopCharge)
            {
                charge.Collect(true);
                return;
            }
            if (p.kind == Coop.StopVoice)
            {
                voice.Collect(true);
                return;
            }
            // Receive has already run Valid, so once the pose and stop kinds have returned above,
            // kind is a Clips index here.
            string key = Coop.Clips[p.kind];
            bool line = p.kind < Coop.FirstEffect;
            // Kinds below FirstEffect are voice lines, BeamCharge has its own output, and all
            // other effects share fx.
            MeleeOutput output = line ? voice : key == "BeamCharge" ? charge : fx;
            // Voice and charge stop whatever they were playing, so only one line or one charge
            // sounds at a time, while effects may overlap up to the output's cap.
            if (output != fx)
            {
                output.Collect(true);
            }
            Play(output, key, line, false);
        }

        private void Play(MeleeOutput output, string key, bool line, bool loop)
        {
            // MeleeOutput depends on winmm, so other platforms play nothing.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            // The voice plugin's Enabled setting mutes remote voice lines only.
            if (line && Coop.Enabled?.Value == false)
            {
                return;
            }
            var local = Coop.Local();
            float distance = local ? Vector3.Distance(local.corePosition, transform.position) : 0;
            // Full volume within 12 units, then falling off: at 44 units the gain is 1/(1+32/32) =
            // 0.5.
            float gain = 1 / (1 + Mathf.Max(0, distance - 12) / 32);
            // The kick swing, hit and flip sounds are cut to 35 percent.
            if (key == "KickSwing" || key == "KickHit" || key == "KickFlip") gain *= .35f;
            // Missing config entries default to 80 for voices and 65 for effects; at 44 units a
            // voice line plays at round(0.5 * 80) = 40 percent.
            int percent = Mathf.RoundToInt(gain * (line ? Coop.VoiceVolume?.Value ?? 80 : Coop.EffectsVolume?.Value ?? 65));
            if (percent <= 0) return;
            try
            {
                // Voice lines load from the Voices folder, and effects and wind from Effects; any
                // failure, such as a missing clip or a percent that Scale rejects, is logged as a
                // warning instead of thrown.
                output.Play(key, System.IO.Path.Combine(Coop.Folder, line ? "Voices" : "Effects"), percent, loop);
            }
            catch (Exception error)
            {
                Debug.LogWarning("Gohan multiplayer audio " + key + ": " + error.Message);
            }
        }

        /// <summary>
        /// Releases finished voice, effect and charge shots every frame; the wind is a loop and
        /// ends only by reset.
        /// </summary>
        private void Update()
        {
            voice.Collect(false);
            fx.Collect(false);
            charge.Collect(false);
            // Stops the wind once no pose has arrived for over a second.
            if (looping && Time.unscaledTime - received > 1f)
            {
                wind.Collect(true);
                looping = false;
            }
        }
        /// <summary>
        /// Resets and frees every playback when the component is destroyed, so no device handles or
        /// pinned buffers outlive it.
        /// </summary>
        private void OnDestroy()
        {
            voice.Collect(true);
            fx.Collect(true);
            wind.Collect(true);
            charge.Collect(true);
        }
    }
}
