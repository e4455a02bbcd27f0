using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvriNia.Modules
{
    /// <summary>
    /// Collects everything the survivor adds to the game. The lists are filled while the plugin
    /// starts, and the game takes them all as one content pack through the Provider.
    /// </summary>
    internal static class Content
    {
        private static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        private static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        private static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        private static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        private static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        private static readonly List<Type> entityStates = new List<Type>();
        private static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        private static readonly List<EffectDef> effectDefs = new List<EffectDef>();

        internal static void AddCharacterBodyPrefab(GameObject bodyPrefab)
        {
            bodyPrefabs.Add(bodyPrefab);
        }

        internal static void AddMasterPrefab(GameObject masterPrefab)
        {
            masterPrefabs.Add(masterPrefab);
        }

        internal static void AddSurvivorDef(SurvivorDef survivorDef)
        {
            survivorDefs.Add(survivorDef);
        }

        internal static void AddSkillDef(SkillDef skillDef)
        {
            skillDefs.Add(skillDef);
        }

        internal static void AddSkillFamily(SkillFamily skillFamily)
        {
            skillFamilies.Add(skillFamily);
        }

        /// <summary>
        /// Networked state changes name their state by its index in the game's state catalog, so
        /// every state the survivor enters must be listed here.
        /// </summary>
        internal static void AddEntityState(Type entityState)
        {
            entityStates.Add(entityState);
        }

        internal static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;

            buffDefs.Add(buffDef);
            return buffDef;
        }

        /// <summary>
        /// The prefab needs an EffectComponent: the game spawns effects only through their def.
        /// </summary>
        internal static void CreateAndAddEffectDef(GameObject effectPrefab)
        {
            effectDefs.Add(new EffectDef(effectPrefab));
        }

        /// <summary>
        /// Hands the collected content to the game when it loads its content packs.
        /// </summary>
        internal class Provider : IContentPackProvider
        {
            private readonly ContentPack contentPack = new ContentPack();

            public string identifier => HenryPlugin.GUID;

            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
            {
                contentPack.identifier = identifier;
                contentPack.bodyPrefabs.Add(bodyPrefabs.ToArray());
                contentPack.masterPrefabs.Add(masterPrefabs.ToArray());
                contentPack.survivorDefs.Add(survivorDefs.ToArray());
                contentPack.skillDefs.Add(skillDefs.ToArray());
                contentPack.skillFamilies.Add(skillFamilies.ToArray());
                contentPack.entityStateTypes.Add(entityStates.ToArray());
                contentPack.buffDefs.Add(buffDefs.ToArray());
                contentPack.effectDefs.Add(effectDefs.ToArray());

                args.ReportProgress(1f);
                yield break;
            }

            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
            {
                ContentPack.Copy(contentPack, args.output);
                args.ReportProgress(1f);
                yield break;
            }

            public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
            {
                args.ReportProgress(1f);
                yield break;
            }
        }
    }
}
