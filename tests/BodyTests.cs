// The survivor's body: flight and Air Fighter (J13), the HUD (J15), death (J16) and the dev-test file (J17).
using System.IO;
using System.Linq;
using Example;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class BodyTests
    {
        private static string TestFile => Path.Combine(Host.GameFolder, "BepInEx", "config", "gohan_test.txt");

        /// <summary>
        /// The first status is read while flying and the second after landing: 14.4 is the base 12
        /// raised by the +20% the log names (12 × 1.2), and the move speed goes from 7 to 10.15, so
        /// flight also sets the pace.
        /// </summary>
        [Fact]
        public void HoldingJumpOnceTheJumpsAreSpentFliesFasterAndTheExtraJumpsAddDamageUntilLanding()
        {
            // Two feathers, and walking forward so that looking down descends.
            File.WriteAllText(TestFile, "feather 2\nrun forward");
            try
            {
                var lines = Game.Play("run", "wait:8", "aim:-60", "hold:jump:0.3", "wait:0.3", "hold:jump:1", "status", "wait:3", "status");
                var stats = lines.Where(line => line.StartsWith("[status] damage")).ToList();
                // IndexOf gives -1 when the flight line never appears, which the next assert turns
                // into a failure.
                int flew = lines.IndexOf("[state] BeastGohanBody Flight: GohanFlying");
                Assert.True(flew >= 0);
                Assert.Contains("[Info   :Beast Gohan] [GohanAirFighter] 2 extra jump(s) -> +20% damage while flying", lines);
                Assert.StartsWith("[status] damage 14.4 attackSpeed 1 moveSpeed 10.15 ", stats[0]);
                Assert.EndsWith(" jumps 2", stats[0]);
                // Skipping to the flight line makes this pass only if an Idle state follows the
                // flight, that is, only if landing ended it.
                Assert.Contains("[state] BeastGohanBody Flight: Idle", lines.Skip(flew));
                Assert.StartsWith("[status] damage 12 attackSpeed 1 moveSpeed 7 ", stats[1]);
            }
            finally
            {
                // The file is removed even on failure, so later tests do not read its settings.
                File.Delete(TestFile);
            }
        }

        [Fact]
        public void NeitherAHoldWithAJumpLeftNorBrokenShortHoldsFly()
        {
            // With no test file, the first 1 s hold comes while a jump is left, and the two 0.2 s
            // holds are split by a 0.1 s gap, so no single hold lasts long enough to count.
            var lines = Game.Play("run", "wait:8", "hold:jump:1", "wait:0.3", "hold:jump:0.2", "wait:0.1", "hold:jump:0.2", "wait:1");
            Assert.DoesNotContain("[state] BeastGohanBody Flight: GohanFlying", lines);
        }

        [Fact]
        public void TheDevTestFileIsReadWithinHalfASecondAndEachReadRebuildsTheSettings()
        {
            // The enemy is spawned before the file exists, so the first read happens in the next
            // Play, within its half second.
            Game.Play("run", "wait:8", "enemy:3");
            File.WriteAllText(TestFile, "god\ntension 50\nawaken 3\nspeed 0.5\nzoom 20");
            try
            {
                var lines = Game.Play("wait:0.5", "status", "hurt:50", "status");
                // With no run line in the file the log shows run=stop, so settings a read does not
                // name fall back rather than keep an earlier value.
                Assert.Contains("[Info   :Beast Gohan] [GohanTest] god=True noenemies=False run=stop speed=0.5", lines);
                Assert.DoesNotContain(lines, line => line.StartsWith("[hit] LemurianBody"));
                // Last is used because the status after hurt:50 comes last; 160/160 shows the
                // damage took nothing.
                Assert.Equal("[status] BeastGohanBody health 160/160 shield 0 alive True", lines.Last(line => line.StartsWith("[status] BeastGohanBody")));
                Assert.Contains(lines, line => line.StartsWith("[status] buffs") && line.Contains("GohanAwakened x1"));
                Assert.Equal("[status] tension 50", lines.First(line => line.StartsWith("[status] tension")));
                // Time.timeScale is global engine state, so it can be checked after Play returns.
                Assert.Equal(0.5f, Time.timeScale);
                Camera camera = CameraRigController.readOnlyInstancesList.Last().sceneCam;
                Assert.Equal(20f, camera.fieldOfView);

                // The second file names neither speed nor zoom, so the asserts below show that a
                // read rebuilds every setting from scratch.
                File.WriteAllText(TestFile, "noenemies\nkill");
                // A later edit, however coarse the file system's clock.
                File.SetLastWriteTimeUtc(TestFile, File.GetLastWriteTimeUtc(TestFile).AddSeconds(1));
                lines = Game.Play("wait:0.5");
                Assert.Contains("[death] LemurianBody (by none)", lines);
                Assert.Contains("[death] BeastGohanBody (by none)", lines);
                Assert.Equal(1f, Time.timeScale);
                Assert.NotEqual(20f, camera.fieldOfView);
            }
            finally
            {
                File.Delete(TestFile);
            }
        }

        [Fact]
        public void TheHudShowsTheGaugeUnderTheHealthBarAndTheSpecialBorderWhileEmpowered()
        {
            Game.Play("run", "wait:8");
            HUD hud = CameraRigController.readOnlyInstancesList.Last().hud;
            Transform gauge = hud.mainContainer.transform.Find("GohanBeastGauge");
            Transform border = hud.GetComponentsInChildren<SkillIcon>().Single(i => i.targetSkillSlot == SkillSlot.Special).transform.Find("GohanSpecialBorder");
            // A local function, so each call reads the label's current text rather than the text
            // at this point.
            string Tier() => gauge.Find("Tier").GetComponent<TMP_Text>().text;
            var bar = new Vector3[4];
            // GetWorldCorners fills the four corners starting at the bottom-left, so bar[0].y is
            // the bar's lower edge and the gauge must sit below it.
            hud.healthBar.GetComponent<RectTransform>().GetWorldCorners(bar);
            Assert.True(gauge.gameObject.activeSelf);
            Assert.True(gauge.position.y < bar[0].y);
            Assert.Equal("I'M MY FATHER'S SON", Tier());
            Assert.False(border.gameObject.activeSelf);

            File.WriteAllText(TestFile, "unleash");
            try
            {
                Game.Play("wait:1");
                Assert.StartsWith("UNLEASHED", Tier());
                Assert.True(border.gameObject.activeSelf);
                // Twelve seconds after the file was written the empowered state is over, so the
                // border must be hidden again.
                Game.Play("wait:11");
                Assert.Equal("EXHAUSTED", Tier());
                Assert.False(border.gameObject.activeSelf);
            }
            finally
            {
                File.Delete(TestFile);
            }
        }

        [Fact]
        public void DeathRagdollsTheModelAndAKillFeedsTension()
        {
            var kill = Game.Play("run", "wait:8", "enemy:3:1", "press:primary", "wait:0.5", "status");
            Assert.Contains("[death] LemurianBody (by BeastGohanBody)", kill);
            Assert.Contains("[status] tension 3", kill);

            // The model is taken while the body lives, so its bones can be inspected after death.
            Transform model = Host.Player.modelLocator.modelTransform;
            var death = Game.Play("enemy:3", "hurt:1000", "wait:0.5");
            Assert.Contains("[death] BeastGohanBody (by LemurianBody)", death);
            // GroupBy with First keeps one bone per name, where ToDictionary alone would throw on
            // a repeated bone name.
            var bones = model.GetComponentsInChildren<Transform>(true).GroupBy(t => t.name).ToDictionary(g => g.Key, g => g.First());
            Rigidbody pelvis = bones["WAIST"].GetComponent<Rigidbody>();
            Assert.NotNull(pelvis);
            Assert.Same(pelvis, bones["SPINE2"].GetComponent<CharacterJoint>().connectedBody);
            // the arm's joint twists about the bone, which runs along its local y
            CharacterJoint arm = bones["SHOULDER_L"].GetComponent<CharacterJoint>();
            Assert.Equal(Vector3.up, arm.axis);
            Assert.Equal(Vector3.forward, arm.swingAxis);
            // The animator must be off, or it would keep posing the bones the joints now move.
            Assert.False(model.GetComponent<Animator>().enabled);
            Assert.Equal("physmatRagdoll", bones["SPINE2"].GetComponent<CapsuleCollider>().sharedMaterial.name);
        }
    }
}
