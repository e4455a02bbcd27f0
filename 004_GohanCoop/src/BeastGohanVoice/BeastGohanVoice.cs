/*
 * Plays short WAV clips through the Windows waveOut API, giving each playback its own device
 * handle so several can sound at once. MeleeOutput.Play loads a clip from a file in the given
 * folder or from an embedded resource. It runs the bytes through VoiceMix.Scale to apply a volume
 * percent, parses the chunks and caches the result per key. It then opens a device, pins the
 * sample bytes, prepares and writes a header, and keeps the shot in a list. Collect must be called
 * regularly, or with stop set, so finished shots release their pinned buffer, unmanaged header and
 * device handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace BeastGohanVoice
{
    /// <summary>
    /// Holds up to 24 live playbacks and a cache of decoded clips; Play and Collect share the
    /// active list without any locking.
    /// </summary>
    internal sealed class MeleeOutput
    {
        [DllImport("winmm.dll")]
        private static extern uint waveOutOpen(out IntPtr handle, uint device, ref Format format, IntPtr callback, IntPtr instance, uint flags);
        [DllImport("winmm.dll")]
        private static extern uint waveOutPrepareHeader(IntPtr handle, IntPtr header, uint size);
        [DllImport("winmm.dll")]
        private static extern uint waveOutWrite(IntPtr handle, IntPtr header, uint size);
        [DllImport("winmm.dll")]
        private static extern uint waveOutUnprepareHeader(IntPtr handle, IntPtr header, uint size);
        [DllImport("winmm.dll")]
        private static extern uint waveOutReset(IntPtr handle);
        [DllImport("winmm.dll")]
        private static extern uint waveOutClose(IntPtr handle);

        /// <summary>
        /// Mirrors the WAVEFORMATEX layout that waveOutOpen reads; Pack = 2 keeps the fields at
        /// their 2-byte alignment, and extra stays 0 because Play never fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct Format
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
        /// Mirrors WAVEHDR; it lives in unmanaged memory so waveOut can update its flags while the
        /// clip plays, and CollectOne reads it back to see whether playback finished.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Header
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
        /// One playback: the open device, the unmanaged header, the pin on the sample array and
        /// whether the header was prepared, so cleanup undoes only what was actually done.
        /// </summary>
        private sealed class Shot
        {
            internal IntPtr device;
            internal IntPtr header;
            internal GCHandle pcm;
            internal bool prepared;
        }

        private readonly List<Shot> active = new List<Shot>();
        /// <summary>
        /// Cache keyed by clip name; the stored gain lets Play reuse data only when the same volume
        /// percent is asked for again, because the scaling is baked into the bytes.
        /// </summary>
        private readonly Dictionary<string, (Format format, byte[] pcm, int gain)> clips = new Dictionary<string, (Format, byte[], int)>();
        private static readonly uint headerSize = (uint)Marshal.SizeOf(typeof(Header));

        /// <summary>
        /// Turns any nonzero waveOut result code into an IOException carrying that code.
        /// </summary>
        private static void Check(uint result)
        {
            if (result != 0)
            {
                throw new IOException("Windows waveOut error " + result);
            }
        }

        /// <summary>
        /// gain is a percent from 0 to 100 handed to VoiceMix.Scale; loop repeats the clip until a
        /// Collect with stop set resets the device.
        /// </summary>
        internal void Play(string key, string folder, int gain, bool loop = false)
        {
            Stream stream;
            // A cache miss or a different gain reloads and rescales, so a clip cached at 40
            // percent and requested at 41 is read again.
            if (!clips.TryGetValue(key, out var clip) || clip.gain != gain)
            {
                string file = Path.Combine(folder, key + ".wav");
                // A file named key.wav in folder wins over the embedded resource Melee.key.wav; a
                // missing resource gives null, reported below as FileNotFoundException naming the
                // file path.
                using (stream = File.Exists(file) ? File.OpenRead(file) : typeof(MeleeOutput).Assembly.GetManifestResourceStream("Melee." + key + ".wav"))
                {
                if (stream == null)
                {
                    throw new FileNotFoundException("Missing effect", file);
                }
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    // Scale works on the copy made by ToArray and returns it with the samples
                    // already scaled, so the parser below reads volume-adjusted bytes.
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(VoiceMix.Scale(buffer.ToArray(), gain))))
                    {
                        Format format = default;
                        // Skips the 12-byte RIFF/WAVE header, which Scale has already checked.
                        reader.BaseStream.Position = 12;
                        while (true)
                        {
                            string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                            int size = reader.ReadInt32();
                            long next = reader.BaseStream.Position + size;
                            // Rejects chunk sizes that are negative or run past the end of the
                            // data before anything is read from the chunk.
                            if (size < 0 || next > reader.BaseStream.Length)
                            {
                                throw new InvalidDataException("Invalid WAV size");
                            }
                            if (id == "fmt ")
                            {
                                // Reads the first six fields of the fmt chunk in WAVEFORMATEX
                                // order; any extension bytes are skipped by the seek at the bottom
                                // of the loop.
                                format.tag = reader.ReadUInt16(); format.channels = reader.ReadUInt16(); format.rate = reader.ReadUInt32();
                                format.byteRate = reader.ReadUInt32(); format.align = reader.ReadUInt16(); format.bits = reader.ReadUInt16();
                            }
                            if (id == "data")
                            {
                                // Stores the data chunk bytes together with whatever fmt was seen
                                // before it, then stops parsing, so chunks after data are ignored.
                                clip = (format, reader.ReadBytes(size), gain);
                                clips[key] = clip;
                                break;
                            }
                            // RIFF pads odd-sized chunks with one byte, so a 17-byte chunk
                            // advances 18 bytes.
                            reader.BaseStream.Position = next + (size & 1);
                        }
                    }
                }
                }
            }
            // Releasing finished shots first frees slots before the cap check.
            Collect(false);
            // At 24 live shots the new request is dropped silently rather than queued.
            if (active.Count >= 24)
            {
                return;
            }
            Shot shot = new Shot();
            // uint.MaxValue is WAVE_MAPPER, which lets Windows pick the output device; no callback
            // is given, so completion is polled through the header flags.
            Check(waveOutOpen(out shot.device, uint.MaxValue, ref clip.format, IntPtr.Zero, IntPtr.Zero, 0));
            // Added before the allocations so the catch block can find and undo a half-built shot
            // as the last entry.
            active.Add(shot);
            try
            {
                // Pinning keeps the cached array from moving while the driver reads it; several
                // shots may pin the same array at once.
                shot.pcm = GCHandle.Alloc(clip.pcm, GCHandleType.Pinned);
                shot.header = Marshal.AllocHGlobal((int)headerSize);
                // Flags 12 set WHDR_BEGINLOOP and WHDR_ENDLOOP, and loops at uint.MaxValue makes a
                // looping clip repeat until reset.
                Marshal.StructureToPtr(new Header
                {
                    data = shot.pcm.AddrOfPinnedObject(),
                    length = (uint)clip.pcm.Length,
                    flags = loop ? 12u : 0u,
                    loops = loop ? uint.MaxValue : 0u
                }, shot.header, false);
                Check(waveOutPrepareHeader(shot.device, shot.header, headerSize));
                // Set only after prepare succeeds, so cleanup unprepares exactly the headers that
                // were prepared.
                shot.prepared = true;
                Check(waveOutWrite(shot.device, shot.header, headerSize));
            }
            catch
            {
                // Stop mode resets the device and frees the pin, header and handle created so far,
                // then the error is rethrown.
                CollectOne(active.Count - 1, true);
                throw;
            }
        }

        /// <summary>
        /// With stop false, only shots whose header reports done are released; with stop true,
        /// every shot is reset and released.
        /// </summary>
        internal void Collect(bool stop)
        {
            // Walks backwards so RemoveAt in CollectOne does not shift entries still to be
            // visited.
            for (int index = active.Count - 1; index >= 0; index--)
            {
                CollectOne(index, stop);
            }
        }

        private void CollectOne(int index, bool stop)
        {
            Shot shot = active[index];
            // Reset returns the header to the application; otherwise a header without the
            // WHDR_DONE bit (value 1) is still playing and is left alone.
            if (stop)
            {
                waveOutReset(shot.device);
            }
            else if ((Marshal.PtrToStructure<Header>(shot.header).flags & 1) == 0)
            {
                return;
            }
            // If unprepare fails, the shot stays in the list with its resources intact and is
            // retried on a later Collect.
            if (shot.prepared && waveOutUnprepareHeader(shot.device, shot.header, headerSize) != 0)
            {
                return;
            }
            // The IsAllocated and zero checks cover shots that failed partway through Play.
            if (shot.pcm.IsAllocated)
            {
                shot.pcm.Free();
            }
            if (shot.header != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(shot.header);
            }
            waveOutClose(shot.device);
            active.RemoveAt(index);
        }
    }

    internal static class VoiceMix
    {
        /// <summary>
        /// Scales every 16-bit PCM sample of the data chunk in place by percent/100 and returns the
        /// same array; a percent outside 0 to 100 throws.
        /// </summary>
        internal static byte[] Scale(byte[] wav, int percent)
        {
            if (percent < 0 || percent > 100)
            {
                throw new ArgumentOutOfRangeException("percent");
            }
            using (MemoryStream stream = new MemoryStream(wav))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // The RIFF and WAVE tags are compared as little-endian 32-bit values, and the RIFF
                // size field between them is skipped.
                if (reader.ReadUInt32() != 0x46464952) throw new InvalidDataException("Expected RIFF.");
                reader.ReadUInt32();
                if (reader.ReadUInt32() != 0x45564157) throw new InvalidDataException("Expected WAVE.");
                bool pcm = false;
                // Stops when fewer than 8 bytes remain for another chunk header; reaching the end
                // without a data chunk throws below.
                while (stream.Position + 8 <= stream.Length)
                {
                    uint id = reader.ReadUInt32();
                    uint size = reader.ReadUInt32();
                    long start = stream.Position;
                    if (start + size > stream.Length)
                    {
                        throw new InvalidDataException("Invalid WAV chunk.");
                    }
                    // Only an fmt chunk of at least 16 bytes is inspected: format tag 1 means PCM,
                    // and the field at offset 14 is bits per sample, which must be 16.
                    if (id == 0x20746d66 && size >= 16)
                    {
                        bool tag = reader.ReadUInt16() == 1;
                        stream.Position = start + 14;
                        pcm = tag && reader.ReadUInt16() == 16;
                    }
                    if (id == 0x61746164)
                    {
                        // A data chunk that comes before any valid fmt chunk, or that has an odd
                        // size, cannot be split into 16-bit samples and is rejected.
                        if (!pcm || size % 2 != 0)
                        {
                            throw new InvalidDataException("Expected 16-bit PCM audio.");
                        }
                        for (int offset = (int)start; offset < start + size; offset += 2)
                        {
                            // Each little-endian sample is sign-extended, scaled with integer
                            // division toward zero and written back: 1000 at 65 percent becomes
                            // 650, and -1000 becomes -650, stored as bytes 0x76 0xFD. Because
                            // percent is at most 100, the result always fits in a short.
                            int sample = (short)(wav[offset] | (wav[offset + 1] << 8)) * percent / 100;
                            wav[offset] = (byte)sample;
                            wav[offset + 1] = (byte)(sample >> 8);
                        }
                        return wav;
                    }
                    // Skips the chunk body plus its pad byte when the size is odd.
                    stream.Position = start + size + (size % 2);
                }
            }
            throw new InvalidDataException("Missing WAV data.");
        }
    }
}
