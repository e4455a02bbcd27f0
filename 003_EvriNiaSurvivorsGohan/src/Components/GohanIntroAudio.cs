/*
 * Plays WAV audio directly through the Windows waveOut API. It does nothing on other platforms.
 * Play loads IntroAura.wav once into a static cache with the effects volume already applied
 * (Load), then Shape builds a fresh swell/hold/fade buffer from that cache for each call. PlayOnce
 * reads a named WAV with ReadWav and scales it in place. Both put the buffer on a new GameObject
 * and call Open, which pins the buffer and queues it on a device. Update follows game pause and
 * destroys the object once the buffer should have finished, and OnDestroy releases the device,
 * header and pin in that order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using BepInEx.Bootstrap;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // Intro sounds played straight through WaveOut rather than Wwise/Unity audio, so they
    // don't depend on the voice mod's Wwise bank being loaded.
    public class GohanIntroAudio : MonoBehaviour
    {
        /// <summary>
        /// Same value as Play's default loudness argument.
        /// </summary>
        public const float IntroLoudness = 0.6f;
        /// <summary>
        /// Seconds of swell at the start of a shaped buffer; at 48000 Hz that is 24000 frames.
        /// </summary>
        const float FadeIn = 0.5f;
        /// <summary>
        /// Effects percent that cachedPcm was scaled by; -1 until Load first succeeds, so the first
        /// call always reads the file.
        /// </summary>
        static int cachedGain = -1;
        /// <summary>
        /// Mirrors the native WAVEFORMATEX layout; Pack = 2 keeps it at 18 bytes, so rate and
        /// byteRate sit right after the two leading ushorts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        struct Format
        {
            public ushort tag;
            public ushort channels;
            public uint rate;
            public uint byteRate;
            public ushort align;
            public ushort bits;
            public ushort extra;
        }
        /// <summary>
        /// Mirrors WAVEHDR; Open copies it into unmanaged memory because the device keeps using it
        /// until it is unprepared.
        /// </summary>
        struct Header
        {
            public IntPtr data;
            public uint length;
            public uint recorded;
            public UIntPtr user;
            public uint flags;
            public uint loops;
            public IntPtr next;
            public UIntPtr reserved;
        }
        /// <summary>
        /// Every waveOut call returns 0 on success, which is what the callers check for.
        /// </summary>
        [DllImport("winmm.dll")] static extern uint waveOutOpen(out IntPtr handle, uint device, ref Format format, IntPtr callback, IntPtr instance, uint flags);
        [DllImport("winmm.dll")] static extern uint waveOutPrepareHeader(IntPtr handle, IntPtr header, uint size);
        [DllImport("winmm.dll")] static extern uint waveOutUnprepareHeader(IntPtr handle, IntPtr header, uint size);
        [DllImport("winmm.dll")] static extern uint waveOutWrite(IntPtr handle, IntPtr header, uint size);
        [DllImport("winmm.dll")] static extern uint waveOutReset(IntPtr handle);
        [DllImport("winmm.dll")] static extern uint waveOutClose(IntPtr handle);
        [DllImport("winmm.dll")] static extern uint waveOutPause(IntPtr handle);
        [DllImport("winmm.dll")] static extern uint waveOutRestart(IntPtr handle);
        /// <summary>
        /// The low word sets the left channel and the high word sets the right, so uint.MaxValue
        /// sets both to full.
        /// </summary>
        [DllImport("winmm.dll")] static extern uint waveOutSetVolume(IntPtr handle, uint volume);

        /// <summary>
        /// winmm exists only on Windows, so every entry point returns early elsewhere.
        /// </summary>
        static bool IsWindows { get { return Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor; } }

        // Set the game's WaveOut volume back to full.
        public static void RestoreGameVolume()
        {
            if (!IsWindows)
                return;
            try
            {
                // Mono 16-bit at 48 kHz: byteRate = 48000 × 2 = 96000 and align = 2. The format
                // only has to be accepted by the mapper (device uint.MaxValue) so that a handle
                // exists for the volume call.
                Format format = new Format { tag = 1, channels = 1, rate = 48000, byteRate = 96000, align = 2, bits = 16 };
                IntPtr device;
                if (waveOutOpen(out device, uint.MaxValue, ref format, IntPtr.Zero, IntPtr.Zero, 0) == 0)
                {
                    waveOutSetVolume(device, uint.MaxValue);
                    waveOutClose(device);
                }
            }
            catch (Exception e)
            {
                Log.Warning("Gohan: couldn't restore game volume: " + e.Message);
            }
        }

        /// <summary>
        /// Zero whenever no device is open; OnDestroy uses this to skip closing.
        /// </summary>
        IntPtr device;
        IntPtr header;
        /// <summary>
        /// True only after waveOutPrepareHeader succeeded, so OnDestroy unprepares only what was
        /// prepared.
        /// </summary>
        bool prepared;
        /// <summary>
        /// Keeps pcm at a fixed address while the device reads from it.
        /// </summary>
        System.Runtime.InteropServices.GCHandle pin;
        byte[] pcm;
        Format playFormat;
        bool paused;
        /// <summary>
        /// Both started and length are in unscaled seconds; Update compares them to decide when
        /// playback is over.
        /// </summary>
        float started;
        float length;

        /// <summary>
        /// IntroAura.wav samples with the effects percent already applied, shared by every Play
        /// call until the percent changes.
        /// </summary>
        static byte[] cachedPcm;
        static Format cachedFormat;

        // The intro's aura sound, shaped so it holds at full level until holdUntil, then
        // fades off over fadeOut seconds.
        public static GohanIntroAudio Play(float holdUntil, float fadeOut, float loudness = 0.6f)
        {
            if (!IsWindows)
                return null;
            try
            {
                // Load must succeed first, because Shape reads cachedPcm and cachedFormat.
                if (!Load())
                    return null;
                GameObject go = new GameObject("GohanIntroAudio");
                GohanIntroAudio sfx = go.AddComponent<GohanIntroAudio>();
                // Each instance gets its own buffer sized to holdUntil + fadeOut, so the shared
                // cache is never pinned or played directly.
                sfx.pcm = Shape(holdUntil, fadeOut, Mathf.Clamp01(loudness));
                sfx.playFormat = cachedFormat;
                if (!sfx.Open())
                {
                    // Destroying the object runs OnDestroy, which frees whatever Open managed to
                    // set up before it failed.
                    Destroy(go);
                    return null;
                }
                return sfx;
            }
            catch (Exception e)
            {
                Log.Warning("Gohan intro audio failed: " + e.Message);
                return null;
            }
        }

        // A bundled WAV played once, with the same combat-effects volume and no swell.
        public static GohanIntroAudio PlayOnce(string fileName, float loudness)
        {
            if (!IsWindows)
                return null;
            try
            {
                // Uses the same effects setting as Play; a percent of 0 means no sound at all.
                int percent = EffectsVolume();
                if (percent <= 0)
                    return null;
                string path = Path.Combine(Path.GetDirectoryName(typeof(GohanIntroAudio).Assembly.Location), fileName);
                Format format;
                byte[] soundPcm;
                if (!ReadWav(path, out format, out soundPcm))
                {
                    Log.Warning("Gohan intro audio: can't play " + path);
                    return null;
                }
                // Neither factor exceeds 1, so scaled samples stay inside the 16-bit range. For
                // example, 26% and loudness 0.5 give 0.13, which turns a sample of 10000 into
                // 1300.
                float gain = percent / 100f * Mathf.Clamp01(loudness);
                for (int i = 0; i + 1 < soundPcm.Length; i += 2)
                {
                    // Samples are little-endian 16-bit; casting to short sign-extends the high
                    // byte. The loop stops before any odd trailing byte.
                    int sample = Mathf.RoundToInt(((short)(soundPcm[i] | (soundPcm[i + 1] << 8))) * gain);
                    soundPcm[i] = (byte)sample;
                    soundPcm[i + 1] = (byte)(sample >> 8);
                }
                GameObject go = new GameObject("GohanIntroSound");
                GohanIntroAudio sfx = go.AddComponent<GohanIntroAudio>();
                sfx.pcm = soundPcm;
                sfx.playFormat = format;
                if (!sfx.Open())
                {
                    Destroy(go);
                    return null;
                }
                return sfx;
            }
            catch (Exception e)
            {
                Log.Warning("Gohan intro sound failed: " + e.Message);
                return null;
            }
        }

        // Any PCM WAV we ship, straight off disk.
        static bool ReadWav(string path, out Format format, out byte[] pcm)
        {
            format = new Format();
            pcm = null;
            if (!File.Exists(path))
                return false;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                // Skips the 12-byte RIFF/WAVE header and then walks the chunks, each starting with
                // a 4-byte id and a 4-byte size.
                reader.BaseStream.Position = 12;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size;
                    if (id == "fmt ")
                    {
                        format.tag = reader.ReadUInt16();
                        format.channels = reader.ReadUInt16();
                        format.rate = reader.ReadUInt32();
                        format.byteRate = reader.ReadUInt32();
                        format.align = reader.ReadUInt16();
                        format.bits = reader.ReadUInt16();
                        // Any fmt extension bytes are skipped by the jump to next; extra stays 0
                        // because only plain PCM is accepted.
                        format.extra = 0;
                    }
                    else if (id == "data")
                    {
                        // Only PCM (tag 1) at 16 bits passes. If the data chunk comes before fmt,
                        // the tag is still 0 and the file is rejected.
                        if (format.tag != 1 || format.bits != 16)
                            return false;
                        pcm = reader.ReadBytes(size);
                        return true;
                    }
                    // Chunks are padded to an even length, so an odd size skips one extra byte.
                    reader.BaseStream.Position = next + (size & 1);
                }
            }
            return false;
        }

        public void StopNow()
        {
            Destroy(gameObject);
        }

        // The whole intro in one buffer: a swell from silence over FadeIn seconds, the full
        // sound until holdUntil, then a quadratic fade out so it goes to nothing rather
        // than cutting.
        static byte[] Shape(float holdUntil, float fadeOut, float loudness)
        {
            // Reads the cache filled by Load, so Load must run first.
            int rate = (int)cachedFormat.rate;
            int channels = Math.Max(1, (int)cachedFormat.channels);
            // Output length in frames. For example, holdUntil 3 and fadeOut 1 at 48000 Hz give
            // 192000 frames.
            int total = Mathf.CeilToInt((holdUntil + fadeOut) * rate);
            int srcFrames = cachedPcm.Length / (sizeof(short) * channels);
            byte[] output = new byte[total * channels * sizeof(short)];
            int attack = Mathf.Max(1, Mathf.RoundToInt(FadeIn * rate));
            int fadeStart = Mathf.RoundToInt(holdUntil * rate);
            // At least 1, so the fade division below never divides by zero.
            int fadeLength = Mathf.Max(1, total - fadeStart);
            for (int i = 0; i < total; i++)
            {
                float gain = loudness;
                if (i < attack)
                    gain *= Mathf.SmoothStep(0f, 1f, (float)i / attack);
                if (i > fadeStart)
                {
                    // t falls from 1 to 0 across the fade and is then squared. Halfway through, as
                    // at frame 168000 with fadeStart 144000 and fadeLength 48000, the gain is 0.25
                    // × loudness.
                    float t = 1f - (float)(i - fadeStart) / fadeLength;
                    gain *= t * t;
                }
                // Wraps around the source with the modulo, so a clip shorter than the requested
                // length loops.
                int srcOffset = (i % srcFrames) * channels * sizeof(short);
                for (int ch = 0; ch < channels; ch++)
                {
                    int srcIndex = srcOffset + ch * sizeof(short);
                    int dstIndex = (i * channels + ch) * sizeof(short);
                    // cachedPcm already carries the effects percent, so only the envelope and
                    // loudness are applied here. The gain is at most 1, so the result fits a
                    // short.
                    int sample = Mathf.RoundToInt(((short)(cachedPcm[srcIndex] | (cachedPcm[srcIndex + 1] << 8))) * gain);
                    output[dstIndex] = (byte)sample;
                    output[dstIndex + 1] = (byte)(sample >> 8);
                }
            }
            return output;
        }

        // The same 0-100 "CombatEffectsVolumePercent" setting the voice mod scales combat cues
        // by; 26 if that mod isn't present.
        static int EffectsVolume()
        {
            try
            {
                BepInEx.PluginInfo info;
                // Reads the voice mod's live config by walking its keys and matching both section
                // and key. Any other value type, a missing plugin or an exception falls through to
                // 26.
                if (Chainloader.PluginInfos.TryGetValue("com.velbenix.BeastGohanVoice", out info) && info.Instance)
                {
                    BepInEx.Configuration.ConfigFile config = info.Instance.Config;
                    foreach (BepInEx.Configuration.ConfigDefinition key in config.Keys)
                    {
                        if (key.Section != "Playback" || key.Key != "CombatEffectsVolumePercent")
                            continue;
                        object value = config[key].BoxedValue;
                        if (value is int)
                            return Mathf.Clamp((int)value, 0, 100);
                    }
                }
            }
            catch
            {
            }
            return 26;
        }

        static bool Load()
        {
            int percent = EffectsVolume();
            if (percent <= 0)
                return false;
            // The cache is reused only while the percent is unchanged; a new setting forces the
            // file to be re-read and re-scaled.
            if (cachedPcm != null && cachedGain == percent)
                return true;
            string path = Path.Combine(Path.GetDirectoryName(typeof(GohanIntroAudio).Assembly.Location), "IntroAura.wav");
            if (!File.Exists(path))
            {
                Log.Warning("Gohan intro audio: missing " + path);
                return false;
            }
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.BaseStream.Position = 12;
                Format format = new Format();
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size;
                    if (id == "fmt ")
                    {
                        format.tag = reader.ReadUInt16();
                        format.channels = reader.ReadUInt16();
                        format.rate = reader.ReadUInt32();
                        format.byteRate = reader.ReadUInt32();
                        format.align = reader.ReadUInt16();
                        format.bits = reader.ReadUInt16();
                        format.extra = 0;
                    }
                    else if (id == "data")
                    {
                        if (format.tag != 1 || format.bits != 16)
                            return false;
                        byte[] pcm = reader.ReadBytes(size);
                        // Effects volume baked in, so it plays straight.
                        for (int i = 0; i + 1 < pcm.Length; i += 2)
                        {
                            // Integer scaling truncates toward zero: -20000 × 26 / 100 gives
                            // -5200.
                            int sample = (short)(pcm[i] | (pcm[i + 1] << 8)) * percent / 100;
                            pcm[i] = (byte)sample;
                            pcm[i + 1] = (byte)(sample >> 8);
                        }
                        // The cache is written only on success, so a failed read leaves the
                        // previous cache in place.
                        cachedFormat = format;
                        cachedPcm = pcm;
                        cachedGain = percent;
                        return true;
                    }
                    reader.BaseStream.Position = next + (size & 1);
                }
            }
            return false;
        }

        bool Open()
        {
            Format format = playFormat;
            // Opens without a callback, so the end of playback is detected by timing in Update
            // rather than by a device notification.
            if (waveOutOpen(out device, uint.MaxValue, ref format, IntPtr.Zero, IntPtr.Zero, 0) != 0u)
            {
                // Reset to zero so OnDestroy does not reset or close a handle that was never
                // opened.
                device = IntPtr.Zero;
                return false;
            }
            pin = System.Runtime.InteropServices.GCHandle.Alloc(pcm, System.Runtime.InteropServices.GCHandleType.Pinned);
            uint headerSize = (uint)Marshal.SizeOf<Header>();
            header = Marshal.AllocHGlobal((int)headerSize);
            Marshal.StructureToPtr(new Header { data = pin.AddrOfPinnedObject(), length = (uint)pcm.Length }, header, false);
            // An early return here leaves the device, header and pin allocated; the caller then
            // destroys the object and OnDestroy releases them.
            if (waveOutPrepareHeader(device, header, headerSize) != 0u)
                return false;
            prepared = true;
            if (waveOutWrite(device, header, headerSize) != 0u)
                return false;
            started = Time.unscaledTime;
            // Duration in seconds. For example, 384000 bytes at 96000 bytes/s is 4 s.
            length = pcm.Length / (float)playFormat.byteRate;
            return true;
        }

        void Update()
        {
            // A time scale of 0 counts as the game being paused, and playback is paused and
            // restarted to match it.
            bool nowPaused = Time.timeScale <= 0f;
            if (nowPaused != paused && device != IntPtr.Zero)
            {
                paused = nowPaused;
                if (paused)
                    waveOutPause(device);
                else
                    waveOutRestart(device);
            }
            // Pausing freezes the buffer but unscaledTime keeps ticking, so nudge the start
            // forward every paused frame to keep the end check in step with playback.
            if (paused)
            {
                // Paused frames push the start forward, so the end check measures only the time
                // actually spent playing.
                started += Time.unscaledDeltaTime;
                return;
            }
            // A 0.25 s margin gives the device time to finish the last samples before it is reset.
            if (Time.unscaledTime - started > length + 0.25f)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (device != IntPtr.Zero)
            {
                // Reset stops playback and hands the buffer back, which must happen before it can
                // be unprepared. The header is freed and the pin released only after the device is
                // closed and no longer reads them.
                waveOutReset(device);
                if (prepared)
                    waveOutUnprepareHeader(device, header, (uint)Marshal.SizeOf<Header>());
                waveOutClose(device);
                device = IntPtr.Zero;
            }
            if (header != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(header);
                header = IntPtr.Zero;
            }
            if (pin.IsAllocated)
                pin.Free();
        }
    }
}
