// The survivor's skills: the combo (J4), Beast Kick (J5), Super Explosive Ray (J6), Beast Guard (J7),
// Beam Cannon (J8), Super Beam Cannon (J9) and the effects they spawn (J18).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shared "Game" collection keeps xUnit from running these tests in parallel with the other
    /// classes in it, since they all drive one game host and its single player.
    /// </summary>
    [Collection("Game")]
    public class SkillTests
    {
        /// <summary>
        /// Keeps the hit lines whose attacker word matches and returns each line's last word, the
        /// damage, as text in log order; passing LemurianBody selects hits dealt to the player
        /// instead.
        /// </summary>
        private static string[] Hits(List<string> lines, string attacker = "BeastGohanBody") =>
            lines.Where(l => l.StartsWith("[hit] " + attacker + " ")).Select(l => l.Split(' ').Last()).ToArray();

        /// <summary>
        /// Monsters are sorted from nearest to farthest from the player on every call, so index 0
        /// is always the closest one at that moment.
        /// </summary>
        private static CharacterBody[] Enemies() => TeamComponent.GetTeamMembers(TeamIndex.Monster)
            .Select(t => t.GetComponent<CharacterBody>()).OrderBy(b => (b.corePosition - Host.Player.corePosition).sqrMagnitude).ToArray();

        [Fact]
        public void TheComboLungesAndHitsTwiceThenWithTheHeavierFinisher()
        {
            // enemy:N spawns a monster N metres away, so the one at 3 m is the combo's target.
            Game.Play("run", "wait:8", "enemy:3");
            Vector3 start = Host.Player.transform.position;
            float before = (Enemies()[0].transform.position - start).magnitude;
            // Presses half a second apart chain the three combo steps.
            var lines = Game.Play("press:primary", "wait:0.5", "press:primary", "wait:0.5", "press:primary", "wait:1");

            Assert.Equal(3, lines.Count(l => l == "[state] BeastGohanBody Weapon: BeastCombo"));
            // The finisher deals 1.4 x the 24 of each earlier step, which gives 33.6.
            Assert.Equal(new[] { "24", "24", "33.6" }, Hits(lines));
            // The nearest enemy must end at least 0.5 m closer than before the presses, which
            // shows the lunge carried the player forward.
            Assert.True((Enemies()[0].transform.position - Host.Player.transform.position).magnitude < before - 0.5f);
        }

        [Fact]
        public void BeastKickStunsBurstsChainsFlipsAndCoolsDownFiveSeconds()
        {
            // Enemies stand at 6 and 16 m, and after half a second the nearer one must already be
            // held by the stun.
            var lines = Game.Play("run", "wait:8", "enemy:6", "enemy:16", "press:secondary", "wait:0.5");
            Assert.True(Enemies()[0].GetComponent<SetStateOnHurt>().held);
            lines.AddRange(Game.Play("wait:0.5", "status"));

            // The hits are 96 = 4 x 24, then 24, then 19.2 = 0.8 x 24, and the later hits show the
            // kick reaching past the first enemy.
            Assert.Equal(new[] { "96", "24", "19.2" }, Hits(lines));
            int kick = lines.IndexOf("[state] BeastGohanBody Body: BeastKick");
            // The flip state must be entered after the kick state, not before it.
            Assert.True(kick >= 0 && lines.IndexOf("[state] BeastGohanBody Body: BeastKickFlip") > kick);
            // This status is read about a second after the press, so 3.98 of the cooldown remains.
            Assert.Contains("[status] skill GohanBeastKick: stock 0/1 cooldown 3.98", lines);
        }

        [Fact]
        public void SuperExplosiveRayBlastsTwelveMetresAroundWhereItLands()
        {
            // The loadout word picks the second secondary variant before the run, and the enemies
            // stand at 20, 30 and 35 m.
            var lines = Game.Play("loadout:secondary:1", "run", "wait:8", "enemy:20", "enemy:30", "enemy:35", "press:secondary", "wait:2");

            Assert.Contains("[state] BeastGohanBody Weapon: SuperExplosiveRay", lines);
            Assert.Contains(lines, l => l.EndsWith("[GohanRay] blast at 20m"));
            // The ray lands at 20 m, so the blast reaches the enemy 10 m from it but not the one
            // 15 m from it, beyond the 12 m radius, which makes two hits.
            Assert.Equal(new[] { "144", "144" }, Hits(lines));
            // Enemies()[2] is the 35 m enemy, which must keep its full 300 health.
            Assert.Equal(300f, Enemies()[2].healthComponent.health);
        }

        [Fact]
        public void BeastGuardRejectsTheHitAndCounterKicksTheAttacker()
        {
            var lines = Game.Play("run", "wait:8", "enemy:6", "press:utility", "hurt:20", "wait:2");

            Assert.Contains("[state] BeastGohanBody Weapon2: BeastGuard", lines);
            Assert.Empty(Hits(lines, "LemurianBody"));
            // 160 is the body's base maximum health, so the guarded hit took nothing off.
            Assert.Equal(160f, Host.Player.healthComponent.health);
            Assert.Contains("[state] BeastGohanBody Body: BeastGuardCounter", lines);
            // The counter kick strikes for 60, then 24.
            Assert.Equal(new[] { "60", "24" }, Hits(lines));
        }

        [Fact]
        public void TheGuardHoldsTwoAndAHalfSecondsBurstsWhenTheAttackerIsOutOfReachAndASkillCancelsIt()
        {
            // Status reads at 2.4 s and 2.6 s after the press bracket the guard's 2.5 s life.
            var lines = Game.Play("run", "wait:8", "press:utility", "wait:2.4", "status", "wait:0.2", "status");
            var buffs = lines.Where(l => l.StartsWith("[status] buffs")).ToList();
            Assert.Contains("GohanBeastGuard x1", buffs[0]);
            Assert.DoesNotContain("GohanBeastGuard", buffs[1]);

            // The attacker stands past the counter kick's 70 m, so the guard bursts around him instead.
            Game.Play("run", "wait:8", "enemy:5", "enemy:80", "press:utility");
            // Dealing the damage directly lets the 80 m enemy, Enemies()[1], be named as the
            // attacker.
            lines = Game.Capture(() =>
            {
                Host.Player.healthComponent.TakeDamage(new DamageInfo { attacker = Enemies()[1].gameObject, damage = 20f, position = Host.Player.corePosition });
                FrameLoop.Run(0.5f);
            });
            Assert.DoesNotContain("[state] BeastGohanBody Body: BeastGuardCounter", lines);
            // Only the enemy at 5 m is caught by the burst, with one hit of 48.
            Assert.Equal(new[] { "48" }, Hits(lines));
            Assert.True(Enemies()[0].GetComponent<SetStateOnHurt>().held);

            lines = Game.Play("run", "wait:8", "press:utility", "wait:0.3", "press:primary", "wait:0.1");
            // Pressing primary 0.3 s into the guard ends it early and logs it as cancelled.
            Assert.Contains(lines, l => l.Contains("[GohanGuard] ended after 0.3") && l.Contains("cancelled=True"));
            Assert.Contains("[state] BeastGohanBody Weapon: BeastCombo", lines);
        }

        [Fact]
        public void BeamCannonChargesArmoredThenPiercesEachEnemyOnceHarderOnBosses()
        {
            Game.Play("run", "wait:8", "enemy:10", "enemy:20");
            // The farther enemy at 20 m is marked as a champion.
            Enemies()[1].isChampion = true;
            // At 2.2 s the beam is still charging, and this status reads the armor during the
            // charge.
            var charge = Game.Play("press:special", "wait:2.2", "status");
            var fire = Game.Play("wait:2");

            Assert.Contains("[state] BeastGohanBody Weapon2: BeamCannonStart", charge);
            Assert.Contains("[state] BeastGohanBody Weapon2: ChargeBeamCannon", charge);
            Assert.DoesNotContain("[state] BeastGohanBody Weapon2: FireBeamCannon", charge);
            // Armor reads 120 while charging, against the body's base of 20.
            Assert.Contains(charge, l => l.StartsWith("[status] damage") && l.Contains("armor 120"));
            Assert.Contains("[state] BeastGohanBody Weapon2: FireBeamCannon", fire);
            // Each enemy is struck once, and the champion takes 1.35 x 264 = 356.4.
            Assert.Equal(new[] { "264", "356.4" }, Hits(fire));
        }

        [Fact]
        public void SuperBeamCannonWhileAwakenedHitsThenTicksAndSpendsTheAwakening()
        {
            Game.Play("run", "wait:8", "enemy:10:5000");
            // The dev-test file's "awaken" line is read during the following second of play, and
            // the finally block deletes the file so later tests never see it.
            string file = Path.Combine(BepInEx.Paths.ConfigPath, "gohan_test.txt");
            File.WriteAllText(file, "awaken\n");
            try
            {
                Game.Play("wait:1");
            }
            finally
            {
                File.Delete(file);
            }
            var lines = Game.Play("hold:special:1", "wait:11", "status");

            Assert.Contains("[state] BeastGohanBody Body: SuperBeamCannon", lines);
            Assert.Contains("[state] BeastGohanBody Weapon: GohanRooted", lines);
            Assert.Contains("[state] BeastGohanBody Weapon2: GohanRooted", lines);
            // One 552 hit is followed by sixteen ticks of 48.
            Assert.Equal(new[] { "552" }.Concat(Enumerable.Repeat("48", 16)), Hits(lines));
            Assert.Contains(lines, l => l.Contains("[GohanSuperBeam] spent: awakened=True"));
            Assert.Contains(lines, l => l.StartsWith("[status] buffs") && l.Contains("GohanExhausted") && !l.Contains("GohanAwakened"));
        }

        [Fact]
        public void SkillEffectsBuildTheirVisualsFromTheMeshBooksWithoutErrors()
        {
            // The local check is true if any object's mesh and its renderer's main texture are
            // both named with the prefix.
            bool Built(string prefix) => FrameLoop.AllGameObjects().Any(go =>
                go.GetComponent<MeshFilter>()?.sharedMesh?.name.StartsWith(prefix) == true
                && go.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name.StartsWith(prefix));

            var lines = Game.Play("run", "wait:8", "enemy:6", "press:secondary", "wait:0.2");
            Assert.True(Built("GohanKick_"));
            lines.AddRange(Game.Play("wait:5", "press:special", "wait:2.45"));
            Assert.True(Built("GohanBeam_"));
            // The guard and the ray are played too, so their effects add to the gathered log
            // lines.
            lines.AddRange(Game.Play("wait:2", "press:utility", "hurt:20", "wait:2", "loadout:secondary:1", "run", "wait:8", "enemy:20", "press:secondary", "wait:2"));

            // Any Error, Exception or Warning text in the gathered lines fails the test.
            Assert.DoesNotContain(lines, l => l.Contains("Error") || l.Contains("Exception") || l.Contains("Warning"));
        }
    }
}
