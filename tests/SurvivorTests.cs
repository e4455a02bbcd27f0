// The survivor's start: it loads and registers (J1), the character select display (J2), the spawn intro (J3), and the icons plugin (J19).
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Example;
using RoR2;
using RoR2.Skills;
using Xunit;

namespace Tests
{
    /// <summary>
    /// This class belongs to the shared "Game" collection, so it never runs alongside the other
    /// tests that drive the game.
    /// </summary>
    [Collection("Game")]
    public class SurvivorTests
    {
        /// <summary>
        /// Returns the name token of each variant in the slot's skill family, in family order, so
        /// the asserts check both the variants and their order.
        /// </summary>
        private static string[] Tokens(GenericSkill slot) => slot.skillFamily.variants.Select(v => v.skillDef.skillNameToken).ToArray();

        [Fact]
        public void TheSurvivorLoadsAndRegistersItsBodySkillsSkinMasterAndConfig()
        {
            // BootLog holds the start-up output, and the plugin's name and version must appear in
            // it.
            Assert.Contains(Game.BootLog, line => line.Contains("Loading [Beast Gohan 1.0.0]"));
            Assert.True(Chainloader.PluginInfos.ContainsKey("com.velbenix.BeastGohan"));

            var body = BodyCatalog.FindBodyPrefab("BeastGohanBody").GetComponent<CharacterBody>();
            Assert.Equal("Beast Gohan", Language.GetString(body.baseNameToken));
            // One tuple compares base health, regen, armor and jump count together.
            Assert.Equal((160f, 1.5f, 20f, 2), (body.baseMaxHealth, body.baseRegen, body.baseArmor, body.baseJumpCount));

            var skills = body.GetComponent<SkillLocator>();
            Assert.Equal(new[] { "VELBENIX_GOHAN_PRIMARY_COMBO_NAME" }, Tokens(skills.primary));
            Assert.Equal(new[] { "VELBENIX_GOHAN_SECONDARY_KICK_NAME", "VELBENIX_GOHAN_SECONDARY_RAY_NAME" }, Tokens(skills.secondary));
            Assert.Equal(new[] { "VELBENIX_GOHAN_UTILITY_GUARD_NAME" }, Tokens(skills.utility));
            Assert.Equal(new[] { "VELBENIX_GOHAN_SPECIAL_BEAM_NAME" }, Tokens(skills.special));
            Assert.True(skills.passiveSkill.enabled);
            Assert.Equal("VELBENIX_GOHAN_PASSIVE_NAME", skills.passiveSkill.skillNameToken);
            // The combo's skill def must be RoR2's SteppedSkillDef, the type that steps through
            // numbered steps on each use.
            Assert.IsType<SteppedSkillDef>(skills.primary.skillFamily.variants[0].skillDef);

            var model = body.GetComponent<ModelLocator>().modelTransform;
            Assert.Single(model.GetComponent<ModelSkinController>().skins);
            // The monster master and the survivor def must both reference this exact body prefab
            // object.
            Assert.Same(body.gameObject, MasterCatalog.FindMasterPrefab("BeastGohanMonsterMaster").GetComponent<CharacterMaster>().bodyPrefab);
            Assert.Same(body.gameObject, SurvivorCatalog.FindSurvivorDefFromBody(body.gameObject).bodyPrefab);

            // The config is read from the game folder, where "Unleash Key = V" must be written as
            // the binding.
            string config = File.ReadAllText(Path.Combine(Host.GameFolder, "BepInEx", "config", "com.velbenix.BeastGohan.cfg"));
            Assert.Contains("[Beast Gohan]", config);
            Assert.Contains("Unleash Key = V", config);
        }

        [Fact]
        public void TheSelectDisplayDescendsAndLands()
        {
            // The select word opens character select, and four seconds gives the display time to
            // land.
            var lines = Game.Play("select", "wait:4");
            Assert.Contains("Gohan select display: float=True flightPose=True", string.Join("\n", lines));
            Assert.Contains(lines, line => line.Contains("Gohan select display landed"));
        }

        [Fact]
        public void TheIntroPlaysInvincibleOnTheFirstStageOnlyThenTheMainState()
        {
            var lines = Game.Play("run", "wait:2", "status", "wait:6", "status", "stage", "wait:1", "status");
            // The second intro entry, searched for from just after the first, marks where the
            // stage word's next stage begins, which splits the log in two.
            int second = lines.IndexOf("[state] BeastGohanBody Body: GohanSpawnIntro", lines.IndexOf("[state] BeastGohanBody Body: GohanSpawnIntro") + 1);
            var firstStage = lines.Take(second).ToList();
            var nextStage = lines.Skip(second).ToList();

            Assert.Contains(firstStage, line => line.Contains("[GohanIntro] animation started"));
            var statuses = firstStage.Where(line => line.StartsWith("[status] buffs")).ToList();
            // statuses[0] is read at 2 s, during the intro, and statuses[1] is read at 8 s, after
            // it.
            Assert.Contains("bdHiddenInvincibility", statuses[0]);
            Assert.DoesNotContain("bdHiddenInvincibility", statuses[1]);
            Assert.Contains("[state] BeastGohanBody Body: GenericCharacterMain", firstStage);

            Assert.DoesNotContain(nextStage, line => line.Contains("[GohanIntro] animation started"));
            // On the next stage the body arrives through the teleporter spawn state instead of the
            // intro.
            Assert.Contains("[state] BeastGohanBody Body: SpawnTeleporterState", nextStage);
        }

        [Fact]
        public void TheIconsPluginSetsTheIconsAndLogsAMissingToken()
        {
            var skills = BodyCatalog.FindBodyPrefab("BeastGohanBody").GetComponent<SkillLocator>();
            Assert.Equal("BeastGohanComboIcon", skills.primary.skillFamily.variants[0].skillDef.icon.name);
            Assert.Equal("BeastGohanKickIcon", skills.secondary.skillFamily.variants[0].skillDef.icon.name);
            // The ray variant must carry an icon other than the kick's.
            Assert.NotEqual("BeastGohanKickIcon", skills.secondary.skillFamily.variants[1].skillDef.icon.name);
            Assert.Equal("BeastGohanGuardIcon", skills.utility.skillFamily.variants[0].skillDef.icon.name);
            Assert.Equal("BeastGohanBeamIcon", skills.special.skillFamily.variants[0].skillDef.icon.name);
            Assert.Equal("BeastGohanRageIcon", skills.passiveSkill.icon.name);

            var icons = Chainloader.PluginInfos["com.velbenix.BeastGohanIcons"].Instance;
            // Apply is non-public, so reflection fetches it to run it a second time.
            MethodInfo apply = icons.GetType().GetMethod("Apply", BindingFlags.Instance | BindingFlags.NonPublic);
            SkillDef guard = skills.utility.skillFamily.variants[0].skillDef;
            // Renaming the guard's token makes Apply's lookup by the original token fail, which
            // produces the logged message.
            guard.skillNameToken = "SOMETHING_ELSE";
            try
            {
                var lines = Game.Capture(() => apply.Invoke(icons, null));
                Assert.Contains(lines, line => line.Contains("Could not locate skill VELBENIX_GOHAN_UTILITY_GUARD_NAME"));
            }
            finally
            {
                // The finally block restores the token so later tests in the collection see the
                // real one.
                guard.skillNameToken = "VELBENIX_GOHAN_UTILITY_GUARD_NAME";
            }
        }
    }
}
