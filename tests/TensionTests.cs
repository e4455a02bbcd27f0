// The tension gauge (J10), unleash and finisher (J11), rage and awakening (J12) and the damage hooks (J14).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Example;
using RoR2;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class TensionTests
    {
        /// <summary>The number after NAME in each status line that has it (health without its "/full").</summary>
        private static float[] Status(List<string> lines, string name) => lines
            .Where(line => line.StartsWith("[status] ")).Select(line => line.Split(' '))
            .Where(words => Array.IndexOf(words, name) > 0)
            .Select(words => float.Parse(words[Array.IndexOf(words, name) + 1].Split('/')[0], CultureInfo.InvariantCulture)).ToArray();

        private static string[] Buffs(List<string> lines) => lines.Where(line => line.StartsWith("[status] buffs")).ToArray();

        private const string GohanHits = "[hit] BeastGohanBody -> LemurianBody ";

        /// <summary>Starts a run, writes the dev-test file's `tension 100` once the survivor stands, and plays the words.</summary>
        private static List<string> PlayAtFullTension(params string[] words)
        {
            string file = Path.Combine(Host.GameFolder, "BepInEx", "config", "gohan_test.txt");
            Game.Play("run", "wait:8");
            File.WriteAllText(file, "tension 100\n");
            try
            {
                return Game.Play(new[] { "wait:0.6" }.Concat(words).ToArray());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TensionRisesWithDamageTakenAndHitsArcsAtStirringAndFallsWhenIdle()
        {
            var lines = Game.Play("run", "wait:8", "enemy:3", "enemy:9", "hurt:40", "status", "hurt:60", "status",
                "press:primary", "wait:0.5", "status", "wait:6", "status");
            var tension = Status(lines, "tension");
            // 40/160 x 55 = 13.75; then 60/160 x 55 x 1.5 below half health, with the carried 0.75
            Assert.Equal(new[] { 13f, 44f, 46f }, tension.Take(3));
            Assert.True(tension[3] < 44f);

            // above 34 the punch (2 x 14.1 with 5 rage stacks) arcs to the other enemy for half
            var hits = lines.Where(line => line.StartsWith(GohanHits)).ToList();
            Assert.Equal(new[] { GohanHits + "14.1", GohanHits + "28.2" }, hits);
        }

        [Fact]
        public void KillsParriesAndTeammatesBigHitsNearbyFeedTheGauge()
        {
            var lines = Game.Play("run", "wait:8", "enemy:3:20", "press:primary", "wait:0.5", "status",
                "enemy:3", "press:utility", "wait:0.2", "hurt:20", "wait:2", "status", "ally:10", "ally:40");
            Assert.Contains("[death] LemurianBody (by BeastGohanBody)", lines);
            // a kill gives 3 (with 0.8 from the hit); the parry 7, and the counter's 5x and 2x hits 2 and 0.8
            Assert.Equal(new[] { 3f, 13f }, Status(lines, "tension"));

            CharacterBody player = Host.Player;
            var allies = TeamComponent.GetTeamMembers(TeamIndex.Player).Select(t => t.GetComponent<CharacterBody>())
                .Where(b => b != player).OrderBy(b => (b.corePosition - player.corePosition).sqrMagnitude).ToList();
            void Hit(CharacterBody ally, float damage) =>
                ally.healthComponent.TakeDamage(new DamageInfo { damage = damage, position = ally.corePosition, procCoefficient = 1f });
            Hit(allies[0], 30f); // 10% of 300 health, 10 m away: +4
            Hit(allies[0], 20f); // under 8%: nothing
            Hit(allies[1], 30f); // 40 m away: nothing
            Assert.Equal(new[] { 17f }, Status(Game.Play("status"), "tension"));
        }

        [Fact]
        public void TheUnleashKeyAtFullTensionUnleashesThenTheFinisherSpendsItIntoExhaustion()
        {
            var lines = PlayAtFullTension("enemy:3", "enemy:8", "status", "key:V", "wait:0.5", "key:V", "wait:0.3", "key:V",
                "wait:1.5", "status", "wait:4", "status");
            Assert.Equal(100f, Status(lines, "tension")[0]);
            Assert.Equal(1.15f, Status(lines, "attackSpeed")[0]); // seething at 67 and above

            int unleash = lines.IndexOf("[state] BeastGohanBody Beast: BeastUnleash");
            int finisher = lines.IndexOf("[state] BeastGohanBody Body: BeastFinisher");
            Assert.True(unleash > 0 && finisher > unleash);
            var unleashed = lines.Skip(unleash).Take(finisher - unleash).ToList();
            // 4 x 12 on both enemies within 12 m, then the storm at 1.2 x the unleashed 15.6
            Assert.Equal(2, unleashed.Count(line => line == GohanHits + "48"));
            Assert.Contains(GohanHits + "18.72", unleashed);
            Assert.Contains(unleashed, line => line.Contains("Beast finisher: not yet"));
            Assert.Contains(unleashed, line => line.Contains("Beast finisher: started"));

            var buffs = Buffs(lines);
            Assert.Contains("GohanExhausted", buffs[1]);
            Assert.DoesNotContain("GohanUnleashed", buffs[1]);
            Assert.Equal(new[] { 5.6f, 7f }, Status(lines, "moveSpeed").Skip(1));
            Assert.DoesNotContain("GohanExhausted", buffs[2]);
        }

        [Fact]
        public void RageFollowsMissingHealthAndAwakeningHealsOnceInItsCooldown()
        {
            var lines = Game.Play("run", "wait:8", "enemy:3", "hurt:40", "wait:0.1", "status", "hurt:100", "wait:0.1", "status",
                "wait:6", "status", "hurt:80", "wait:0.1", "status");
            var buffs = Buffs(lines);
            var health = Status(lines, "health");
            // 126.7/160: 2 stacks, +7% damage and +6% attack speed
            Assert.Contains("GohanBeastRage x2", buffs[0]);
            Assert.Equal((12.84f, 1.06f), (Status(lines, "damage")[0], Status(lines, "attackSpeed")[0]));

            // 43.3/160 is under 30%: awakened, healed by 56, the gauge filled
            Assert.InRange(health[1], 99f, 100f);
            Assert.Contains("GohanAwakened x1", buffs[1]);
            Assert.Contains("GohanAwakenCooldown x1", buffs[1]);
            Assert.Equal(100f, Status(lines, "tension")[1]);

            Assert.DoesNotContain("GohanAwakened", buffs[2]);
            Assert.True(health[3] < 48f);
            Assert.DoesNotContain("GohanAwakened", buffs[3]);
            Assert.Contains("GohanBeastRage x7", buffs[3]);
        }

        [Fact]
        public void HitsDealtStealLifeAndWhileUnleashedOneHitIn2Point5sIsStruckBack()
        {
            var lines = Game.Play("run", "wait:8", "enemy:3:1000", "hurt:60", "wait:0.1", "status", "press:primary", "wait:0.5", "status");
            var health = Status(lines, "health");
            float dealt = float.Parse(lines.Single(line => line.StartsWith(GohanHits)).Substring(GohanHits.Length), CultureInfo.InvariantCulture);
            // 3 rage stacks: 1.5% + 3 x 0.45% of the hit, beside 31 frames of 1.5 regen
            Assert.Contains("GohanBeastRage x3", Buffs(lines)[0]);
            Assert.Equal(dealt * (0.015f + 3 * 0.0045f) + 1.5f * 31 / 60, health[1] - health[0], 2);

            lines = PlayAtFullTension("enemy:3:1000", "key:V", "wait:1", "hurt:20", "hurt:20", "wait:2.5", "hurt:20");
            var struck = lines.Where(line => line.Contains("[hit] LemurianBody -> BeastGohanBody") || line == GohanHits + "39").ToList();
            // 2.5 x the unleashed 15.6 back at the attacker; the second hit inside 2.5 s lands (20 x 100/120)
            Assert.Equal(new[] { GohanHits + "39", "[hit] LemurianBody -> BeastGohanBody 16.67", GohanHits + "39" }, struck);
        }
    }
}
