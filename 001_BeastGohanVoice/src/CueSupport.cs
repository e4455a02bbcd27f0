/*
 * Draws voice clips in shuffled rounds without playing the same clip twice in a row, spaces out
 * primary cues with a randomized cooldown, and scales the volume of 16-bit PCM WAV bytes in place.
 * The caller supplies the Random used for shuffles and cooldowns.
 */
using System;
using System.IO;

namespace BeastGohanVoice {
    internal sealed class CuePool {
        private readonly string[] clips;
        private int next;
        private string previous;
        /// <summary>
        /// Keeps the passed array itself and shuffles it in place.
        /// </summary>
        internal CuePool(params string[] clips) {
            this.clips = clips;
            // Setting next to Length makes the first Draw shuffle.
            next = clips.Length;
        }
        internal string Draw(Random random) {
            if (next == clips.Length) {
                // Fisher–Yates shuffle, where each position swaps with a random index from 0 to
                // itself inclusive.
                for (var index = clips.Length - 1; index > 0; index--) {
                    var swap = random.Next(index + 1);
                    Swap(index, swap);
                }
                // Stops a repeat across rounds: with clips A,B and previous B, a shuffle giving
                // B,A becomes A,B.
                if (clips.Length > 1 && clips[0] == previous) Swap(0, random.Next(1, clips.Length));
                next = 0;
            }
            previous = clips[next++];
            return previous;
        }
        private void Swap(int a, int b) {
            var value = clips[a];
            clips[a] = clips[b];
            clips[b] = value;
        }
    }

    internal sealed class PrimaryTiming {
        private float nextAllowed;
        internal bool Ready(float now) { return now >= nextAllowed; }
        internal void Played(float now, Random random) {
            // The cooldown is 5 plus up to just under 4, since NextDouble is below 1.
            nextAllowed = now + 5f + (float)random.NextDouble() * 4f;
        }
    }

    internal static class VoiceMix {
        /// <summary>
        /// Rewrites the given array and returns it; with percent capped at 100, volume can only
        /// drop.
        /// </summary>
        internal static byte[] Scale(byte[] wav, int percent) {
            if (percent < 0 || percent > 100) throw new ArgumentOutOfRangeException("percent");
            using (var stream = new MemoryStream(wav))
            using (var reader = new BinaryReader(stream)) {
                if (reader.ReadUInt32() != 0x46464952u) throw new InvalidDataException("Expected RIFF.");
                reader.ReadUInt32();
                if (reader.ReadUInt32() != 0x45564157u) throw new InvalidDataException("Expected WAVE.");
                var sixteenBit = false;
                while (stream.Position + 8 <= stream.Length) {
                    var id = reader.ReadUInt32();
                    var size = reader.ReadUInt32();
                    var start = stream.Position;
                    if (start + size > stream.Length) throw new InvalidDataException("Invalid WAV chunk.");
                    // Reads the format code at offset 0 and bits per sample at offset 14.
                    if (id == 0x20746D66u && size >= 16) {
                        var pcm = reader.ReadUInt16() == 1;
                        stream.Position = start + 14;
                        sixteenBit = pcm && reader.ReadUInt16() == 16;
                    }
                    if (id == 0x61746164u) {
                        // A sample chunk before the chunk that sets sixteenBit is rejected.
                        if (!sixteenBit || size % 2 != 0) throw new InvalidDataException("Expected 16-bit PCM audio.");
                        for (var offset = (int)start; offset < start + size; offset += 2) {
                            // Little-endian sample, sign-extended by the short cast: -1000 at 50
                            // percent gives -500, written as bytes 0x0C, 0xFE.
                            var sample = ((short)(wav[offset] | (wav[offset + 1] << 8)) * percent) / 100;
                            wav[offset] = (byte)sample;
                            wav[offset + 1] = (byte)(sample >> 8);
                        }
                        return wav;
                    }
                    // Odd-sized chunks carry one pad byte.
                    stream.Position = start + size + (size % 2);
                }
                throw new InvalidDataException("Missing WAV data.");
            }
        }
    }
}
