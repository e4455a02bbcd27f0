// The voice plugin (J20): it loads after the survivor, and the cue rules it rests on: CuePool, PrimaryTiming, DamageReaction and VoiceMix.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BeastGohanVoice;
using BepInEx.Bootstrap;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class VoiceRulesTests
    {
        /// <summary>
        /// Sample always returns the given value, so every draw from this Random is fixed, and 0.0
        /// and 0.9999 pin the two ends of a drawn range.
        /// </summary>
        private sealed class FixedRandom : Random
        {
            private readonly double value;
            public FixedRandom(double value) => this.value = value;
            protected override double Sample() => value;
        }

        [Fact]
        public void TheVoicePluginLoadsAfterTheSurvivorAndStaysIdleOffWindows()
        {
            int survivor = Game.BootLog.FindIndex(line => line.Contains("Loading [Beast Gohan 1.0.0]"));
            int voice = Game.BootLog.FindIndex(line => line.Contains("Loading [Beast Gohan English Voice 1.0.25]"));
            // The range 0 to voice - 1 fails both when the survivor line is missing (-1) and when
            // it comes after the voice line.
            Assert.InRange(survivor, 0, voice - 1);
            var plugin = Chainloader.PluginInfos["com.velbenix.BeastGohanVoice"].Instance;
            // A Unity object converts to true only while it exists and has not been destroyed.
            Assert.True(plugin);
            // Off Windows the plugin's static instance field must stay null.
            if (!OperatingSystem.IsWindows())
                Assert.Null(plugin.GetType().GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }

        [Fact]
        public void CuePoolDrawsEveryClipEachRoundAndNeverRepeatsAcrossAReshuffle()
        {
            // Fifty seeds each draw 30 cues, which is ten rounds of three.
            foreach (int seed in Enumerable.Range(0, 50))
            {
                var random = new Random(seed);
                var pool = new CuePool("A", "B", "C");
                var drawn = Enumerable.Range(0, 30).Select(_ => pool.Draw(random)).ToList();
                for (int round = 0; round < 10; round++)
                    Assert.Equal(new[] { "A", "B", "C" }, drawn.Skip(round * 3).Take(3).OrderBy(c => c));
                // Every neighbouring pair is checked, including pairs that cross a round boundary
                // where the pool reshuffles.
                for (int i = 1; i < drawn.Count; i++)
                    Assert.NotEqual(drawn[i - 1], drawn[i]);
            }
            // A one-clip pool can only return that clip, again and again.
            var single = new CuePool("Only");
            Assert.Equal("Only", single.Draw(new Random(1)));
            Assert.Equal("Only", single.Draw(new Random(1)));
        }

        [Fact]
        public void PrimaryTimingWaitsFiveToNineSeconds()
        {
            var timing = new PrimaryTiming();
            Assert.True(timing.Ready(0f));
            // With 0.5 the wait is 5 + 0.5 x 4 = 7 s, so the cue is ready at 17 but not at 16.9.
            timing.Played(10f, new FixedRandom(0.5));
            Assert.False(timing.Ready(16.9f));
            Assert.True(timing.Ready(17f));
            // A draw of 0.0 gives the 5 s minimum, so the cue is ready at 25, and 0.9999 later
            // gives almost 9 s, so it is ready at 39.
            timing.Played(20f, new FixedRandom(0.0));
            Assert.False(timing.Ready(24.9f));
            Assert.True(timing.Ready(25f));
            timing.Played(30f, new FixedRandom(0.9999));
            Assert.False(timing.Ready(38.9f));
            Assert.True(timing.Ready(39f));
        }

        [Fact]
        public void DamageReactionNeedsAChunkAndALargeHitWithinFourTenthsAndSpacesHurtsAndStopsAtDeath()
        {
            // 200 of 1000 is 20%, exactly the threshold, while 199 falls short, and a zero maximum
            // or a zero percent never counts.
            Assert.True(DamageReaction.IsChunk(200f, 1000f, 20));
            Assert.False(DamageReaction.IsChunk(199f, 1000f, 20));
            Assert.False(DamageReaction.IsChunk(10f, 0f, 20));
            Assert.False(DamageReaction.IsChunk(0f, 1000f, 0));

            var reaction = new DamageReaction();
            Assert.False(reaction.Observe(1000f, 1000f, 20, 0f));
            reaction.NoteLargeHit(1f);
            // The large hit at 1.0 s and the 300 loss at 1.3 s are 0.3 s apart, inside the 0.4 s
            // window.
            Assert.True(reaction.Observe(700f, 1000f, 20, 1.3f));
            // The pair is spent: another sample without a new hit does not count again.
            Assert.False(reaction.Observe(700f, 1000f, 20, 1.35f));
            // A hit and a loss 0.5 s apart are no pair.
            reaction.NoteLargeHit(10f);
            Assert.False(reaction.Observe(400f, 1000f, 20, 10.5f));
            // A changed maximum is not read as damage.
            reaction.NoteLargeHit(20f);
            Assert.False(reaction.Observe(100f, 2000f, 20, 20.1f));
            // Hurt voices are 4 s apart.
            Assert.True(reaction.Hurt(30f));
            // 33.9 is less than 4 s after the hurt voice at 30.
            Assert.False(reaction.Hurt(33.9f));
            Assert.True(reaction.Hurt(34f));
            // Die reports only once, and after it Hurt stays false.
            Assert.True(reaction.Die());
            Assert.False(reaction.Die());
            Assert.False(reaction.Hurt(100f));
        }

        /// <summary>
        /// Builds a 44-byte WAV header with the given format code and bit depth, one channel and a
        /// data length, then the data itself, so each case can break one field.
        /// </summary>
        private static byte[] Wav(ushort format, ushort bits, params byte[] data)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(0x46464952u);
            writer.Write(0u);
            writer.Write(0x45564157u);
            writer.Write(0x20746D66u);
            writer.Write(16u);
            writer.Write(format);
            writer.Write((ushort)1);
            writer.Write(22050u);
            writer.Write(44100u);
            writer.Write((ushort)2);
            writer.Write(bits);
            writer.Write(0x61746164u);
            writer.Write((uint)data.Length);
            writer.Write(data);
            return stream.ToArray();
        }

        [Fact]
        public void VoiceMixScalesSixteenBitSamplesAndRefusesOtherData()
        {
            // Two 16-bit samples follow: 1000 and -3.
            byte[] wav = Wav(1, 16, BitConverter.GetBytes((short)1000).Concat(BitConverter.GetBytes((short)-3)).ToArray());
            byte[] scaled = VoiceMix.Scale(wav, 50);
            // Scale changes the samples in place and returns the same array.
            Assert.Same(wav, scaled);
            // The samples are the last four bytes, and at 50%, 1000 becomes 500 while -3 (-1.5)
            // comes back as -1.
            Assert.Equal(500, BitConverter.ToInt16(scaled, scaled.Length - 4));
            Assert.Equal(-1, BitConverter.ToInt16(scaled, scaled.Length - 2));

            // A percent of 101 lies outside the accepted range.
            Assert.Throws<ArgumentOutOfRangeException>(() => VoiceMix.Scale(Wav(1, 16, 0, 0), 101));
            byte[] notRiff = Wav(1, 16, 0, 0);
            // Changing the first byte breaks the file's opening tag.
            notRiff[0] = (byte)'X';
            Assert.Throws<InvalidDataException>(() => VoiceMix.Scale(notRiff, 50));
            // An 8-bit file, format code 3, and a 3-byte data chunk that cannot hold whole 16-bit
            // samples are all refused.
            Assert.Throws<InvalidDataException>(() => VoiceMix.Scale(Wav(1, 8, 0, 0), 50));
            Assert.Throws<InvalidDataException>(() => VoiceMix.Scale(Wav(3, 16, 0, 0), 50));
            Assert.Throws<InvalidDataException>(() => VoiceMix.Scale(Wav(1, 16, 0, 0, 0), 50));
        }
    }
}
