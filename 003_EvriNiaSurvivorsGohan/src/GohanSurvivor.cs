/*
 * Registers a playable survivor and configures its prefab: stats, model scale, fist hitbox, state
 * machines, skills, skin and AI master, all set up during InitializeCharacter. It then subscribes
 * to global game hooks. Those hooks share state through the GohanTension and GohanFlightController
 * components on each body and through GohanBuffs buff counts. Damage dealt and taken, kills and
 * parries raise the tension gauge. The unleashed state changes stat bonuses, rejects incoming hits
 * and strikes back, and extra jumps are turned into flight damage stacks. InitializeCharacter
 * fixes the order: the module Init calls run before skills, skins, body components and hooks.
 */
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using EvriNia.Modules;
using EvriNia.Modules.Characters;
using EvriNia.Survivors.Gohan.Components;
using EvriNia.Survivors.Gohan.SkillStates;
using EntityStates;
using System.IO;
using DamageTypeCombo = RoR2.DamageTypeCombo;
using BlastAttack = RoR2.BlastAttack;
using EntityStateMachine = RoR2.EntityStateMachine;

namespace EvriNia.Survivors.Gohan
{
    public class GohanSurvivor : SurvivorBase<GohanSurvivor>
    {
        /// <summary>
        /// Prefix for every language token of this survivor. IsGohan also identifies bodies by
        /// comparing baseNameToken with GOHAN_PREFIX + "NAME", so changing it changes body
        /// detection as well as text lookup.
        /// </summary>
        public const string GOHAN_PREFIX = "VELBENIX_GOHAN_";

        /// <summary>
        /// Filled only after a successful load, so later calls reuse it without reading the disk.
        /// After a failed load it stays null and the next call tries again.
        /// </summary>
        private static Texture2D portrait;
        /// <summary>
        /// Multiplies the model and display prefab scale in AdditionalBodySetup. SetupFistHitbox
        /// also reuses it as the hitbox height above the body, 1.1 units.
        /// </summary>
        private const float SizeScale = 1.1f;

        // CharacterBody.maxJumpCount has no public setter, so it is looked up once through reflection
        // (the property if it is writable, otherwise its backing field) and reused on every RecalculateStats.
        private static System.Reflection.PropertyInfo maxJumpCountProperty;
        private static System.Reflection.FieldInfo maxJumpCountField;
        /// <summary>
        /// Set before the lookup runs, so a failed lookup is tried and warned about only once.
        /// Afterwards both reflection members may stay null, and SetMaxJumpCount then does nothing.
        /// </summary>
        private static bool maxJumpCountLooked;

        public override string assetBundleName => "beastgohanbundle";

        public override string bodyName => "BeastGohanBody";

        public override string masterName => "BeastGohanMonsterMaster";

        public override string modelPrefabName => "mdlBeastGohan";

        public override string displayPrefabName => "BeastGohanDisplay";

        public override string survivorTokenPrefix => GOHAN_PREFIX;

        /// <summary>
        /// Expression-bodied, so each read builds a new BodyInfo and calls LoadPortrait again,
        /// which returns the cached texture after the first success.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = GOHAN_PREFIX + "NAME",
            subtitleNameToken = GOHAN_PREFIX + "SUBTITLE",
            characterPortrait = LoadPortrait(),
            bodyColor = new Color(0.95f, 0.55f, 0.15f),
            sortPosition = 70f,

            crosshair = VanillaAssets.crosshair,
            podPrefab = VanillaAssets.survivorPod,

            maxHealth = 160f,
            healthRegen = 1.5f,
            armor = 20f,

            jumpCount = 2,
        };

        /// <summary>
        /// Also rebuilt on each read from the renderers present at that moment; it returns an empty
        /// array while characterModelObject is unset.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => GetCustomRendererInfos();

        private CustomRendererInfo[] GetCustomRendererInfos()
        {
            List<CustomRendererInfo> infos = new List<CustomRendererInfo>();
            if (!characterModelObject) return infos.ToArray();

            foreach (Renderer renderer in characterModelObject.GetComponentsInChildren<Renderer>(true))
            {
                // Particle and trail renderers are skipped, as are renderers whose names start
                // with "Ult"; InitializeSkins converts the materials of those Ult renderers
                // directly.
                if (renderer is ParticleSystemRenderer || renderer is TrailRenderer || renderer.name.StartsWith("Ult")) continue;

                // Only childName is filled, so each entry refers to its renderer by object name;
                // two renderers sharing a name give two entries with that same name.
                infos.Add(new CustomRendererInfo
                {
                    childName = renderer.name
                });
            }

            return infos.ToArray();
        }

        public override UnlockableDef characterUnlockableDef => null;

        public override ItemDisplaysBase itemDisplays => null;

        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }

        public override CharacterBody prefabCharacterBody { get; protected set; }

        public override GameObject characterModelObject { get; protected set; }

        public override CharacterModel prefabCharacterModel { get; protected set; }

        public override GameObject displayPrefab { get; protected set; }

        /// <summary>
        /// Reads portrait.jpg from the folder holding the plugin assembly and decodes it with
        /// Texture2D.LoadImage, which resizes the 2x2 placeholder to the image's real size. It logs
        /// an error and returns null when the file is missing or cannot be decoded.
        /// </summary>
        private static Texture2D LoadPortrait()
        {
            if (portrait) return portrait;

            string path = Path.Combine(Path.GetDirectoryName(HenryPlugin.instance.Info.Location), "portrait.jpg");
            if (!File.Exists(path))
            {
                Log.Error($"Gohan portrait was not found at {path}");
                return null;
            }

            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                Log.Error("Gohan portrait could not be read.");
                return null;
            }

            texture.name = "GohanPortrait";
            portrait = texture;
            Log.Info("Loaded Gohan portrait.");
            return portrait;
        }

        /// <summary>
        /// AddHooks runs last and subscribes static events on every call, so calling this method a
        /// second time would register each handler twice.
        /// </summary>
        public override void InitializeCharacter()
        {
            base.InitializeCharacter();

            GohanStates.Init();
            GohanTension.BindConfig(HenryPlugin.instance.Config);
            GohanTokens.Init();
            GohanAssets.Init(assetBundle);
            GohanBuffs.Init(assetBundle);

            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();
            AdditionalBodySetup();
            AddHooks();
        }

        /// <summary>
        /// Scaling happens before SetupFistHitbox, which divides the wanted hitbox size by the
        /// model's lossy scale. Scaling afterwards would leave the hitbox 1.1 times its intended
        /// world size.
        /// </summary>
        private void AdditionalBodySetup()
        {
            characterModelObject.transform.localScale *= SizeScale;
            if (displayPrefab) displayPrefab.transform.localScale *= SizeScale;
            SetupFistHitbox();

            // Runs after SetupFistHitbox, so the group is built around the moved and resized
            // transform.
            Prefabs.SetupHitBoxGroup(characterModelObject, "FistGroup", "FistHitbox");

            // Model components are added only when missing, so a model that already carries one
            // keeps its configured copy.
            if (!characterModelObject.GetComponent<GohanAnimationDriver>()) characterModelObject.AddComponent<GohanAnimationDriver>();
            if (!characterModelObject.GetComponent<GohanProceduralMotion>()) characterModelObject.AddComponent<GohanProceduralMotion>();
            if (!characterModelObject.GetComponent<GohanPoseGuard>()) characterModelObject.AddComponent<GohanPoseGuard>();
            if (!characterModelObject.GetComponent<GohanRagdoll>()) characterModelObject.AddComponent<GohanRagdoll>();
            if (!characterModelObject.GetComponent<GohanFace>()) characterModelObject.AddComponent<GohanFace>();
            if (!characterModelObject.GetComponent<GohanRollBones>()) characterModelObject.AddComponent<GohanRollBones>();
            if (displayPrefab)
            {
                if (!displayPrefab.GetComponent<GohanFace>()) displayPrefab.AddComponent<GohanFace>();
                if (!displayPrefab.GetComponent<GohanMenuIdle>()) displayPrefab.AddComponent<GohanMenuIdle>();
                if (!displayPrefab.GetComponent<GohanRollBones>()) displayPrefab.AddComponent<GohanRollBones>();
            }
            // Added without a presence check, unlike the model components above. The stat and
            // damage hooks in this class read GohanFlightController through GetComponent on the
            // body.
            bodyPrefab.AddComponent<GohanRageController>();
            bodyPrefab.AddComponent<GohanKiAura>();
            bodyPrefab.AddComponent<GohanFlightController>();
            bodyPrefab.AddComponent<GohanSZAura>();
            bodyPrefab.AddComponent<GohanTension>();
            bodyPrefab.AddComponent<GohanDevTest>();
        }

        /// <summary>
        /// Moves FistHitbox under the model root, places it 1.6 units ahead of the body and
        /// SizeScale units up, and sets its local scale so its world size equals
        /// GohanStaticValues.fistHitboxSize. For example, with a model lossy scale of 1.1 and a
        /// wanted x size of 2.2, local x becomes 2.2 / 1.1 = 2, which the parent scales back to
        /// 2.2.
        /// </summary>
        private void SetupFistHitbox()
        {
            ChildLocator locator = characterModelObject.GetComponent<ChildLocator>();
            Transform hitbox = locator ? locator.FindChild("FistHitbox") : null;
            if (!hitbox)
            {
                Log.Error("FistHitbox is missing from the Gohan model.");
                return;
            }

            Transform modelRoot = characterModelObject.transform;
            Transform body = bodyPrefab.transform;
            // worldPositionStays keeps the world transform while reparenting; position and
            // rotation are overwritten right after.
            hitbox.SetParent(modelRoot, true);
            hitbox.position = body.position + body.forward * 1.6f + Vector3.up * SizeScale;
            hitbox.rotation = body.rotation;
            Vector3 parent = modelRoot.lossyScale;
            Vector3 wanted = GohanStaticValues.fistHitboxSize;
            // Mathf.Max keeps a zero parent scale from causing a division by zero; such an axis
            // gets a very large local scale instead.
            hitbox.localScale = new Vector3(
                wanted.x / Mathf.Max(0.0001f, parent.x),
                wanted.y / Mathf.Max(0.0001f, parent.y),
                wanted.z / Mathf.Max(0.0001f, parent.z));
            Collider collider = hitbox.GetComponent<Collider>();
            // With allowDestroyingAssets set, DestroyImmediate can remove the collider even from a
            // loaded asset, leaving the hitbox as a bare transform.
            if (collider) UnityEngine.Object.DestroyImmediate(collider, true);
            Log.Info($"Fist hitbox world size {hitbox.lossyScale} at {hitbox.position - body.position}");
        }

        /// <summary>
        /// Replaces every state machine on the prefab. GenericCharacterMain and GohanSpawnIntro are
        /// given for the Body machine, and preferredInitialStateType names the same intro. Skills
        /// pick their machine by name: the kick and counter kick use Body, the combo and ray use
        /// Weapon, and the guard and beam use Weapon2.
        /// </summary>
        public override void InitializeEntityStateMachines()
        {
            Prefabs.ClearEntityStateMachines(bodyPrefab);
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(GenericCharacterMain), typeof(GohanSpawnIntro));
            prefabCharacterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(GohanSpawnIntro));

            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Beast", null, null, false);
            Prefabs.AddEntityStateMachine(bodyPrefab, "Flight", null, null, false);
        }

        /// <summary>
        /// Existing generic skills are cleared first, so the slots created below are the prefab's
        /// only ones.
        /// </summary>
        public override void InitializeSkills()
        {
            Skills.ClearGenericSkills(bodyPrefab);
            AddPassiveSkill();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();
        }

        private void AddPassiveSkill()
        {
            // The icon prefers PassiveIcon.png next to the plugin and falls back to the bundle
            // sprite only when LoadSprite returns null. Every skill icon below follows the same
            // pattern.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = GOHAN_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = GOHAN_PREFIX + "PASSIVE_DESCRIPTION",
                icon = LoadSprite("PassiveIcon.png") ?? assetBundle.LoadAsset<Sprite>("texPassiveIcon")
            };
        }

        private void AddPrimarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            // A SteppedSkillDef with stepCount 3 cycles BeastCombo through three steps. A press
            // within the 0.45 second grace window continues the chain instead of starting over.
            RoR2.Skills.SteppedSkillDef comboDef = Skills.CreateSkillDef<RoR2.Skills.SteppedSkillDef>(
                new SkillDefInfo("GohanBeastCombo", GOHAN_PREFIX + "PRIMARY_COMBO_NAME", GOHAN_PREFIX + "PRIMARY_COMBO_DESCRIPTION", LoadSprite("PrimaryIcon.png") ?? assetBundle.LoadAsset<Sprite>("texPrimaryIcon"), new SerializableEntityStateType(typeof(BeastCombo)), "Weapon"));
            comboDef.stepCount = 3;
            comboDef.stepGraceDuration = 0.45f;
            Skills.AddPrimarySkills(bodyPrefab, comboDef);
        }

        private void AddSecondarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);

            // The kick takes the Body machine, the same one TryCounterKick interrupts, so it can
            // overlap skills on Weapon or Weapon2 but not a counter kick.
            SkillDef kickDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "GohanBeastKick",
                skillNameToken = GOHAN_PREFIX + "SECONDARY_KICK_NAME",
                skillDescriptionToken = GOHAN_PREFIX + "SECONDARY_KICK_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_STUNNING" },
                skillIcon = LoadSprite("KickIcon.png") ?? assetBundle.LoadAsset<Sprite>("texSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(BeastKick)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 5f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });

            // Unlike the kick, it runs on Weapon, cancels sprinting on activation and has an 8
            // second cooldown. Both definitions are added to the one secondary family below.
            SkillDef rayDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "GohanSuperExplosiveRay",
                skillNameToken = GOHAN_PREFIX + "SECONDARY_RAY_NAME",
                skillDescriptionToken = GOHAN_PREFIX + "SECONDARY_RAY_DESCRIPTION",
                keywordTokens = new string[] { },
                skillIcon = LoadSprite("RayIcon.png") ?? assetBundle.LoadAsset<Sprite>("texSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(SuperExplosiveRay)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 8f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = true,
                forceSprintDuringState = false
            });

            Skills.AddSecondarySkills(bodyPrefab, kickDef, rayDef);
        }

        /// <summary>
        /// Builds a sprite from a PNG in the plugin folder, with a centered pivot, 100 pixels per
        /// unit and clamped wrapping. A missing file logs a warning; a failed decode returns null
        /// without logging. Each call reads and decodes the file again, with no cache.
        /// </summary>
        private static Sprite LoadSprite(string file)
        {
            string path = Path.Combine(Path.GetDirectoryName(HenryPlugin.instance.Info.Location), file);
            if (!File.Exists(path))
            {
                Log.Warning("Gohan: missing icon " + path);
                return null;
            }

            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!tex.LoadImage(File.ReadAllBytes(path))) return null;
            tex.name = Path.GetFileNameWithoutExtension(file);
            tex.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
        }

        private void AddUtilitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);

            // Because of mustKeyPress, holding the key does not re-trigger the guard. Because of
            // beginSkillCooldownOnSkillEnd, the 8 second cooldown starts only when BeastGuard
            // ends. It runs on Weapon2, where TryCounterKick looks for a running BeastGuard.
            SkillDef guardDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "GohanBeastGuard",
                skillNameToken = GOHAN_PREFIX + "UTILITY_GUARD_NAME",
                skillDescriptionToken = GOHAN_PREFIX + "UTILITY_GUARD_DESCRIPTION",
                skillIcon = LoadSprite("GuardIcon.png") ?? assetBundle.LoadAsset<Sprite>("texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(BeastGuard)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 8f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });

            Skills.AddUtilitySkills(bodyPrefab, guardDef);
        }

        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);

            // Fields left out take SkillDefInfo's defaults. The beam starts at BeamCannonStart on
            // Weapon2, the machine it shares with the guard.
            SkillDef beamDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "GohanSpecialBeamCannon",
                skillNameToken = GOHAN_PREFIX + "SPECIAL_BEAM_NAME",
                skillDescriptionToken = GOHAN_PREFIX + "SPECIAL_BEAM_DESCRIPTION",
                skillIcon = LoadSprite("BeamIcon.png") ?? assetBundle.LoadAsset<Sprite>("texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(BeamCannonStart)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseMaxStock = 1,
                baseRechargeInterval = 12f,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true
            });

            Skills.AddSpecialSkills(bodyPrefab, beamDef);
        }

        /// <summary>
        /// Renderers skipped by GetCustomRendererInfos have their shared materials converted to the
        /// Hopoo shader here. The hair rest pose and the converted ultimate eye material are then
        /// stored in GohanUltimateLook statics, before one default skin is built from
        /// baseRendererInfos.
        /// </summary>
        public override void InitializeSkins()
        {
            foreach (Renderer renderer in prefabCharacterModel.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer.name.StartsWith("Ult") && renderer.sharedMaterial)
                    renderer.sharedMaterial = Materials.ConvertDefaultShaderToHopoo(renderer.sharedMaterial);
            }

            GohanUltimateLook.CaptureHairRest(prefabCharacterModel.transform);

            Material ultEyes = assetBundle.LoadAsset<Material>("matGohanUltEyes");
            if (ultEyes) GohanUltimateLook.ultEyes = Materials.ConvertDefaultShaderToHopoo(ultEyes);
            else Log.Warning("Ultimate Gohan eye material missing from the bundle");

            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            CharacterModel.RendererInfo[] defaultRendererInfos = prefabCharacterModel.baseRendererInfos;
            SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN",
                assetBundle.LoadAsset<Sprite>("texMainSkin"),
                defaultRendererInfos,
                prefabCharacterModel.gameObject);
            skinController.skins = new[] { defaultSkin };
        }

        /// <summary>
        /// Clones the vanilla Merc AI master under masterName and points it at this body, so
        /// AI-controlled copies use Merc's AI setup. If the Merc master is unavailable, only an
        /// error is logged and no master is registered.
        /// </summary>
        public override void InitializeCharacterMaster()
        {
            GameObject aiMasterPrefab = VanillaAssets.mercMaster;
            if (!aiMasterPrefab)
            {
                Log.Error("Could not clone Merc's AI.");
                return;
            }

            GameObject master = aiMasterPrefab.InstantiateClone(masterName, true);
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            EvriNia.Modules.Content.AddMasterPrefab(master);
        }

        /// <summary>
        /// These subscriptions are global and run for every body. RecalculateStats applies to any
        /// body holding the Gohan buffs, and the damage-taken hook also reacts to big hits on
        /// teammates; the other handlers filter with IsGohan.
        /// </summary>
        private void AddHooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStats;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            On.RoR2.UI.HUD.Awake += HUD_Awake;
            On.RoR2.Stage.RespawnCharacter += Stage_RespawnCharacter;
        }

        /// <summary>
        /// On the first stage, for a master using this body, the drop pod is switched off only for
        /// the original respawn. The finally block restores usePod even if orig throws. Other
        /// stages and masters, and stages without a pod, take the normal path.
        /// </summary>
        private void Stage_RespawnCharacter(On.RoR2.Stage.orig_RespawnCharacter orig, Stage self, CharacterMaster characterMaster)
        {
            if (!self || !self.usePod || !characterMaster || characterMaster.bodyPrefab != bodyPrefab || !GohanSpawnIntro.IsFirstStage())
            {
                orig(self, characterMaster);
                return;
            }

            self.usePod = false;
            try { orig(self, characterMaster); }
            finally { self.usePod = true; }
        }

        /// <summary>
        /// Each HUD gets the tension bar and special border once, after the original Awake has run.
        /// </summary>
        private void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, RoR2.UI.HUD self)
        {
            orig(self);
            if (self && !self.GetComponent<GohanTensionHud>()) self.gameObject.AddComponent<GohanTensionHud>();
            if (self && !self.GetComponent<GohanSpecialBorder>()) self.gameObject.AddComponent<GohanSpecialBorder>();
        }

        /// <summary>
        /// Only kills credited to a Gohan attacker count; a null report or a missing gauge changes
        /// nothing.
        /// </summary>
        private void OnCharacterDeath(DamageReport report)
        {
            if (report == null || !IsGohan(report.attackerBody)) return;
            // Finishing a foe feeds a Supreme charge hard, and still fills the gauge outside it.
            GohanTension tension = GohanTension.Of(report.attackerBody);
            if (tension && tension.Unleashed) tension.Feed(0.9f);
            else if (tension) tension.Add(3f);
        }

        /// <summary>
        /// Matches by name token rather than by prefab, so any body whose baseNameToken matches
        /// counts, including AI copies built from the same body.
        /// </summary>
        private static bool IsGohan(CharacterBody body)
        {
            return body && body.baseNameToken == GOHAN_PREFIX + "NAME";
        }

        /// <summary>
        /// Writes through the cached property when it is writable, otherwise through the field.
        /// When neither was found it does nothing, and the extra jumps stay on the body.
        /// </summary>
        private static void SetMaxJumpCount(CharacterBody body, int value)
        {
            if (!maxJumpCountLooked)
            {
                maxJumpCountLooked = true;
                const System.Reflection.BindingFlags any = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                maxJumpCountProperty = typeof(CharacterBody).GetProperty("maxJumpCount", any);
                if (maxJumpCountProperty == null || !maxJumpCountProperty.CanWrite)
                {
                    maxJumpCountProperty = null;
                    // plain field, or the auto-property backing field
                    maxJumpCountField = typeof(CharacterBody).GetField("maxJumpCount", any)
                        ?? typeof(CharacterBody).GetField("<maxJumpCount>k__BackingField", any);
                }
                if (maxJumpCountProperty == null && maxJumpCountField == null)
                    Log.Warning("[GohanAirFighter] couldn't find CharacterBody.maxJumpCount to remove extra jumps");
            }
            if (maxJumpCountProperty != null) maxJumpCountProperty.SetValue(body, value, null);
            else if (maxJumpCountField != null) maxJumpCountField.SetValue(body, value);
        }

        /// <summary>
        /// Runs after the original, so maxJumpCount already includes any bonus jumps. It lowers the
        /// count back to baseJumpCount and stores the surplus as airFighterStacks. Example: base 2
        /// with maxJumpCount 4 gives extraJumps 2, jumps drop to 2, and flying damage gains 0.2.
        /// </summary>
        private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);
            if (!IsGohan(self)) return;

            GohanFlightController flight = self.GetComponent<GohanFlightController>();
            if (!flight) return;

            // "Air Fighter": jumps beyond the base count are taken away again and turned into stacks of
            // +10% damage while flying
            int extraJumps = Mathf.Max(0, self.maxJumpCount - self.baseJumpCount);
            if (extraJumps > 0) SetMaxJumpCount(self, self.baseJumpCount);
            // The R2API stat hook read the old stack count during orig, so a change marks stats
            // dirty for another pass. On that pass extraJumps equals the stored count and nothing
            // is marked, which ends the loop.
            if (extraJumps != flight.airFighterStacks)
            {
                flight.airFighterStacks = extraJumps;
                Log.Info($"[GohanAirFighter] {extraJumps} extra jump(s) -> +{extraJumps * 0.1f * 100f:0}% damage while flying");
                self.MarkAllStatsDirty();
            }
            // diagnostic: the bonus only applies while flying, so log when that changes
            if (extraJumps > 0)
            {
                bool flying = flight.isFlying;
                if (flying != flight.airFighterLoggedFlying)
                {
                    flight.airFighterLoggedFlying = flying;
                    Log.Info($"[GohanAirFighter] {(flying ? "flying" : "not flying")}: damage {self.damage:0.0}");
                }
            }
        }

        /// <summary>
        /// Adds to the R2API stat coefficients for any body, based on its buffs. Each rage stack
        /// gives +3.5% damage and +3% attack speed, so 10 stacks give +35% and +30%. The unleashed
        /// branch replaces the tension threshold bonus and the exhaustion slow rather than stacking
        /// with them.
        /// </summary>
        private void RecalculateStats(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!sender) return;

            int rage = GohanBuffs.rageBuff ? sender.GetBuffCount(GohanBuffs.rageBuff) : 0;
            if (rage > 0)
            {
                args.damageMultAdd += 0.035f * rage;
                args.attackSpeedMultAdd += 0.03f * rage;
            }

            if (GohanBuffs.awakenBuff && sender.HasBuff(GohanBuffs.awakenBuff))
            {
                args.attackSpeedMultAdd += 0.5f;
                args.moveSpeedMultAdd += 0.3f;
                args.armorAdd += 100f;
            }

            int tension = GohanBuffs.tensionBuff ? sender.GetBuffCount(GohanBuffs.tensionBuff) : 0;
            if (GohanBuffs.unleashedBuff && sender.HasBuff(GohanBuffs.unleashedBuff))
            {
                // unleashed: no exhaustion penalty, and shorter cooldowns
                args.damageMultAdd += 0.30f;
                args.attackSpeedMultAdd += 0.4f;
                args.moveSpeedMultAdd += 0.25f;
                args.cooldownMultAdd -= 0.4f;
            }
            else
            {
                // Outside unleashed, 67 or more tension stacks add 15% attack speed, and
                // exhaustion slows movement through the reduction multiplier.
                if (tension >= 67) args.attackSpeedMultAdd += 0.15f;
                if (GohanBuffs.exhaustedBuff && sender.HasBuff(GohanBuffs.exhaustedBuff)) args.moveSpeedReductionMultAdd += 0.25f;
            }

            if (GohanBuffs.beamChargeBuff && sender.HasBuff(GohanBuffs.beamChargeBuff)) args.armorAdd += 100f;
            // mult-based so it all but stops him while guarding
            if (GohanBuffs.guardBuff && sender.HasBuff(GohanBuffs.guardBuff)) args.moveSpeedReductionMultAdd += 3f;

            // +45% move speed while flying
            GohanFlightController flight = sender.GetComponent<GohanFlightController>();
            if (flight && flight.isFlying)
            {
                args.moveSpeedMultAdd += 0.45f;
                // Air Fighter: +10% damage per extra jump
                if (flight.airFighterStacks > 0) args.damageMultAdd += 0.1f * flight.airFighterStacks;
            }
        }

        /// <summary>
        /// Handles each damaging hit a Gohan deals to something other than himself: it fills
        /// tension, may arc primary hits, and heals. It stops early on zero damage, missing damage
        /// info or a proc coefficient of 0. Proc is clamped to 0..1 and scales every gain.
        /// </summary>
        private void OnServerDamageDealt(DamageReport report)
        {
            if (report == null || report.damageDealt <= 0f || report.damageInfo == null) return;
            CharacterBody attacker = report.attackerBody;
            if (!IsGohan(attacker) || !attacker.healthComponent || report.victimBody == attacker) return;

            float proc = Mathf.Clamp01(report.damageInfo.procCoefficient);
            if (proc <= 0f) return;

            GohanTension gauge = GohanTension.Of(attacker);

            // Outside unleashed, the gain is the hit's damage relative to Gohan's damage stat
            // times 0.4, clamped to 0.35..4. A hit for 3x his damage stat at proc 1 adds 1.2; a
            // weak hit still adds 0.35 times proc. While unleashed, a flat 0.18 times proc goes to
            // Feed instead.
            if (gauge && gauge.Unleashed)
            {
                gauge.Feed(0.18f * proc);
            }
            else if (gauge && attacker.damage > 0f)
            {
                // striking a foe fills the gauge in proportion to the hit's strength
                gauge.Add(Mathf.Clamp(report.damageDealt / attacker.damage * 0.4f, 0.35f, 4f) * proc);
            }

            // At 34 tension or while unleashed, primary hits arc on to a nearby foe
            if (gauge)
            {
                // Checked after this hit's gain has already been given to the gauge. Only hits
                // whose damage source includes Primary arc.
                if (gauge.Unleashed || gauge.Tension >= 34)
                {
                    if ((report.damageInfo.damageType.damageSource & DamageSource.Primary) != 0 && report.victimBody)
                        StirringArc(attacker, gauge, report);
                }
            }

            int rage = GohanBuffs.rageBuff ? attacker.GetBuffCount(GohanBuffs.rageBuff) : 0;
            // Life steal is 1.5% plus 0.45% per rage stack, times proc. With 10 stacks, a 100
            // damage hit at proc 1 heals 100 * 0.06 = 6.
            float lifeSteal = 0.015f + 0.0045f * rage;
            attacker.healthComponent.Heal(report.damageDealt * lifeSteal * proc, default);
        }

        // Arcs from the struck foe to the nearest other living enemy within 12m
        private void StirringArc(CharacterBody attacker, GohanTension tension, DamageReport report)
        {
            // Candidates are enemy hurtboxes, one per entity, nearest first. The team falls back
            // to Player when the attacker has no team component. The loop strikes only the first
            // living candidate that is not the original victim, then stops.
            Vector3 from = report.victimBody.corePosition;
            var found = new System.Collections.Generic.List<HurtBox>();
            new SphereSearch
            {
                origin = from,
                radius = 12f,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
            }.RefreshCandidates()
             .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player))
             .FilterCandidatesByDistinctHurtBoxEntities()
             .OrderCandidatesByDistance()
             .GetHurtBoxes(found);

            for (int i = 0; i < found.Count; i++)
            {
                HurtBox box = found[i];
                if (!box || !box.healthComponent || !box.healthComponent.alive || box.healthComponent == report.victim) continue;
                // Arc damage is half the hit's ratio to Gohan's damage stat, so a hit for 2x his
                // damage gives 1.
                float blast = report.damageDealt / attacker.damage * 0.5f;
                tension.Strike(from, box.transform.position, blast, 1.5f);
                break;
            }
        }

        /// <summary>
        /// Works in three steps around the original. Before orig, an unleashed rejection and a
        /// guard parry can each mark the hit rejected, so orig receives it already rejected. After
        /// orig, tension is added from the damage taken; that step returns early on rejected hits,
        /// so a rejected hit gives no damage-based tension.
        /// </summary>
        private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Holds the victim's gauge whenever the victim is Gohan, unleashed or not; the parry
            // and post-damage steps use it either way.
            CharacterBody victim = self ? self.body : null;
            GohanTension unleashedTension = IsGohan(victim) ? GohanTension.Of(victim) : null;

            // While unleashed, a hit from another attacker is rejected and struck back at its source,
            // at most once every 2.5 seconds.
            if (unleashedTension && unleashedTension.Unleashed && damageInfo != null && !damageInfo.rejected && damageInfo.damage > 0f
                && damageInfo.attacker && damageInfo.attacker != victim.gameObject && Time.time >= unleashedTension.instinctReadyTime)
            {
                // Example: an unleashed Gohan hit at time 10 rejects that hit and cannot reject
                // another before 12.5. The strike aims at the attacker's core when it has a body,
                // otherwise at its transform.
                damageInfo.rejected = true;
                unleashedTension.instinctReadyTime = Time.time + 2.5f;
                CharacterBody attacker = damageInfo.attacker.GetComponent<CharacterBody>();
                Vector3 aim = attacker ? attacker.corePosition : damageInfo.attacker.transform.position;
                unleashedTension.Strike(victim.corePosition, aim, 2.5f, 2f);
            }

            // While guarding, every hit is parried and Gohan loses nothing
            if (victim && damageInfo != null && !damageInfo.rejected
                && GohanBuffs.guardBuff && victim.HasBuff(GohanBuffs.guardBuff)
                && damageInfo.attacker != victim.gameObject && damageInfo.damage > 0f)
            {
                // Reached only for hits not already rejected by the unleashed step, so one hit
                // never triggers both.
                damageInfo.rejected = true;
                if (unleashedTension) unleashedTension.Add(7f); // a parry builds tension
                // guardCounterUsedBuff acts as a 2.5 second lockout. Only the first parry in that
                // window counters; later parries are still rejected but do nothing more.
                if (GohanBuffs.guardCounterUsedBuff && !victim.HasBuff(GohanBuffs.guardCounterUsedBuff))
                {
                    victim.AddTimedBuff(GohanBuffs.guardCounterUsedBuff, 2.5f);
                    // counter with a kick at the attacker, or a burst when that isn't possible
                    if (!TryCounterKick(victim, damageInfo)) Counter(victim);
                }
            }

            orig(self, damageInfo);
            if (damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f || !self || self.fullCombinedHealth <= 0f) return;
            if (!victim) return;

            // w is the hit as a fraction of full health plus shield: 40 damage on 200 gives 0.2,
            // adding 11 to Gohan's own gauge (0.2 * 55). Any other victim losing 8% or more adds 4
            // to each same-team Gohan within 30 m, since 900 is 30 squared.
            float w = damageInfo.damage / self.fullCombinedHealth;
            GohanTension tension = unleashedTension;
            if (tension) tension.Add(w * 55f);
            else if (w >= 0.08f && victim.teamComponent)
            {
                // a teammate's big hit raises the tension of every nearby Gohan on the same team
                foreach (GohanTension t in GohanTension.instances)
                {
                    CharacterBody cb = t ? t.GetComponent<CharacterBody>() : null;
                    if (!cb || !cb.teamComponent || cb.teamComponent.teamIndex != victim.teamComponent.teamIndex) continue;
                    if ((cb.corePosition - victim.corePosition).sqrMagnitude <= 900f) t.Add(4f);
                }
            }
        }

        // Counter kick: Gohan leaves his guard and kicks the foe that struck him, if it is alive and within range
        private bool TryCounterKick(CharacterBody victim, DamageInfo damageInfo)
        {
            // Every check comes before any effect, so a false return leaves health, buffs and
            // states untouched and lets the Counter burst run instead.
            if (!victim.hasEffectiveAuthority) return false;

            GameObject attacker = damageInfo.attacker;
            CharacterBody target = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (!target || target == victim || !target.healthComponent || !target.healthComponent.alive) return false;

            const float maxDistance = 70f;
            // Compared squared: a 70 m range is 4900 square units, with no square root needed.
            if ((target.corePosition - victim.corePosition).sqrMagnitude > maxDistance * maxDistance) return false;

            EntityStateMachine cast = EntityStateMachine.FindByCustomName(victim.gameObject, "Body");
            if (!cast) return false;

            if (victim.healthComponent) victim.healthComponent.HealFraction(0.1f, default);
            // The guard is cleared, and 0.3 seconds of hidden invincibility covers the switch into
            // the kick.
            victim.ClearTimedBuffs(GohanBuffs.guardBuff);
            victim.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.3f);

            // The guard state is ended and the kick takes over the body state machine.
            EntityStateMachine held = EntityStateMachine.FindByCustomName(victim.gameObject, "Weapon2");
            if (held && held.state is BeastGuard) held.SetNextStateToMain();
            // InterruptPriority.Death is the highest priority, so the counter kick replaces
            // whatever the Body machine is running.
            cast.SetInterruptState(new BeastGuardCounter { target = target.gameObject }, InterruptPriority.Death);
            return true;
        }

        /// <summary>
        /// Fallback counter: it heals 10% and fires a 10 m stunning blast around Gohan for 4x his
        /// damage, with no falloff. At a damage stat of 12 that is 48. NeverHitSelf keeps the blast
        /// off Gohan himself.
        /// </summary>
        private void Counter(CharacterBody victim)
        {
            if (victim.healthComponent) victim.healthComponent.HealFraction(0.1f, default);

            // A stunning burst around Gohan.
            DamageTypeCombo counterType = DamageTypeCombo.GenericUtility;
            counterType.damageType |= DamageType.Stun1s;
            new BlastAttack
            {
                attacker = victim.gameObject,
                inflictor = victim.gameObject,
                teamIndex = victim.teamComponent ? victim.teamComponent.teamIndex : TeamIndex.Player,
                position = victim.corePosition,
                radius = 10f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = victim.damage * 4f,
                baseForce = 1500f,
                procCoefficient = 1f,
                crit = victim.RollCrit(),
                damageType = counterType,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            // The effect and sound play whether or not the blast hit anything; the effect is
            // skipped only when its asset is missing.
            if (GohanAssets.rushBurstEffect) EffectManager.SpawnEffect(GohanAssets.rushBurstEffect, new EffectData { origin = victim.corePosition, scale = 10f }, true);
            Util.PlaySound("Play_loader_m1_impact", victim.gameObject);
        }
    }
}
