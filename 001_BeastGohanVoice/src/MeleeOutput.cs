/*
 * Plays short WAV clips through the Windows waveOut API, opening one device per shot so clips can
 * overlap. Play loads a clip from the folder or an embedded resource, scales it, parses its RIFF
 * chunks and caches format and samples per key and gain, then pins the samples and queues one
 * buffer. Shots stay in active until Collect finds them done or stops them, which frees the pin,
 * header and device.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;
using System.Text;
using System.IO;

namespace BeastGohanVoice;

internal sealed class MeleeOutput
{
    /// <summary>
    /// Each shot owns its device, unmanaged header and pinned sample handle, and prepared records
    /// whether the header must be unprepared before it is freed.
    /// </summary>
    private sealed class Shot { internal nint device, header; internal GCHandle pcm; internal bool prepared; }
    /// <summary>
    /// Pack = 2 gives the 18-byte WAVEFORMATEX layout; extra is cbSize and stays 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)] struct Format { public ushort tag, channels; public uint rate, byteRate; public ushort align, bits, extra; }
    struct Header { public nint data; public uint length, recorded; public nuint user; public uint flags, loops; public nint next; public nuint reserved; }
    [DllImport("winmm.dll")] static extern uint waveOutOpen(out nint handle, uint device, ref Format format, nint callback, nint instance, uint flags);
    [DllImport("winmm.dll")] static extern uint waveOutPrepareHeader(nint handle, nint header, uint size);
    [DllImport("winmm.dll")] static extern uint waveOutWrite(nint handle, nint header, uint size);
    [DllImport("winmm.dll")] static extern uint waveOutUnprepareHeader(nint handle, nint header, uint size);
    [DllImport("winmm.dll")] static extern uint waveOutReset(nint handle);
    [DllImport("winmm.dll")] static extern uint waveOutClose(nint handle);
    [DllImport("winmm.dll")] static extern uint waveOutPause(nint handle);
    [DllImport("winmm.dll")] static extern uint waveOutRestart(nint handle);
    static readonly uint headerSize = (uint)Marshal.SizeOf<Header>();
    private readonly List<Shot> active = new();
    private readonly Dictionary<string, (Format format, byte[] pcm, int gain)> clips = new();
    private bool paused;

    internal void SetPaused(bool pause)
    {
        if (paused == pause) return;
        paused = pause;
        foreach (Shot shot in active) if (shot.device != IntPtr.Zero) { if (pause) waveOutPause(shot.device); else waveOutRestart(shot.device); }
    }

    private static void Check(uint result)
    { if (result != 0) throw new IOException("Windows waveOut error " + result); }

    internal void Play(string key, string folder, int gain, bool loop = false)
    {
        // A cached clip is reused only at the same gain, and a new gain reloads and rescales the
        // whole file.
        if (!clips.TryGetValue(key, out var loaded) || loaded.gain != gain)
        {
            string folderPath = Path.Combine(folder, key + ".wav");
            using Stream? opened = File.Exists(folderPath) ? File.OpenRead(folderPath)
                : typeof(MeleeOutput).Assembly.GetManifestResourceStream("Melee." + key + ".wav");
            if (opened == null) throw new FileNotFoundException("Missing effect", folderPath);
            using var file = new MemoryStream();
            opened.CopyTo(file);
            using var reader = new BinaryReader(new MemoryStream(VoiceMix.Scale(file.ToArray(), gain)));
            Format format = default;
            // Offset 12 skips the RIFF id, size and WAVE tag to reach the first chunk.
            reader.BaseStream.Position = 12;
            while (true)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4)); int size = reader.ReadInt32();
                long next = reader.BaseStream.Position + size;
                if (size < 0 || next > reader.BaseStream.Length) throw new InvalidDataException("Invalid WAV size");
                // Only the first 16 bytes of fmt are read, and any extension is skipped by the
                // jump to next.
                if (id == "fmt ") { format.tag = reader.ReadUInt16(); format.channels = reader.ReadUInt16(); format.rate = reader.ReadUInt32(); format.byteRate = reader.ReadUInt32(); format.align = reader.ReadUInt16(); format.bits = reader.ReadUInt16(); }
                if (id == "data") { loaded = (format, reader.ReadBytes(size), gain); clips[key] = loaded; break; }
                // Chunks are padded to even length, so a size of 7 moves 8 bytes on; a file with
                // no data chunk reads past the end and throws.
                reader.BaseStream.Position = next + (size & 1);
            }
        }
        Collect(false);
        // Finished shots are collected first, and with 24 still playing the new shot is dropped
        // without error.
        if (active.Count >= 24) return;
        Shot shot = new();
        // uint.MaxValue is WAVE_MAPPER, which lets Windows choose the output device.
        Check(waveOutOpen(out shot.device, uint.MaxValue, ref loaded.format, IntPtr.Zero, IntPtr.Zero, 0));
        // The shot is added before the buffer work so the catch can clean it up as the last entry.
        active.Add(shot);
        try
        {
            shot.pcm = GCHandle.Alloc(loaded.pcm, GCHandleType.Pinned); shot.header = Marshal.AllocHGlobal((int)headerSize);
            // Flags 12 mark the buffer as both loop start and end, and uint.MaxValue loops repeat
            // it while the device runs.
            Header header = new() { data = shot.pcm.AddrOfPinnedObject(), length = (uint)loaded.pcm.Length, flags = loop ? 12u : 0, loops = loop ? uint.MaxValue : 0 };
            Marshal.StructureToPtr(header, shot.header, false);
            Check(waveOutPrepareHeader(shot.device, shot.header, headerSize)); shot.prepared = true;
            Check(waveOutWrite(shot.device, shot.header, headerSize));
            if (paused) waveOutPause(shot.device);
        }
        catch { CollectOne(active.Count - 1, true); throw; }
    }

    internal void Collect(bool stop)
    { for (int i = active.Count - 1; i >= 0; i--) CollectOne(i, stop); }

    private void CollectOne(int index, bool stop)
    {
        Shot shot = active[index];
        if (stop) waveOutReset(shot.device);
        else if ((Marshal.PtrToStructure<Header>(shot.header).flags & 1) == 0) return;
        // If unprepare fails, the shot stays in active and is retried on a later Collect.
        if (shot.prepared && waveOutUnprepareHeader(shot.device, shot.header, headerSize) != 0) return;
        if (shot.pcm.IsAllocated) shot.pcm.Free(); if (shot.header != IntPtr.Zero) Marshal.FreeHGlobal(shot.header);
        waveOutClose(shot.device); active.RemoveAt(index);
    }
}
