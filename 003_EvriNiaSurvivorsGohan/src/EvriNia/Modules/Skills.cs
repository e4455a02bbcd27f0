/*
 * Sets up a body's skill slots. ClearGenericSkills removes the slots the prefab came with.
 * CreateGenericSkillWithSkillFamily adds a slot with an empty SkillFamily and hooks it into the
 * body's SkillLocator, and CreateSkillDef builds skill defs from a SkillDefInfo. The Add...Skills
 * methods find a slot's family through the locator and append the defs as variants. Call order
 * matters: clearing after creating would destroy the new slots too, and adding skills before their
 * slot exists reads a null locator field. Every family and skill def made here is handed to
 * Content.
 */
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;

namespace EvriNia.Modules
{
    internal static class Skills
    {
        /// <summary>
        /// Removes every skill slot the body came with, so it gets only the slots added after.
        /// </summary>
        internal static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // Passing true also finds slots on inactive children. DestroyImmediate removes them at
            // once instead of at frame end, so the slots added right after are the only ones left.
            foreach (GenericSkill skill in bodyPrefab.GetComponentsInChildren<GenericSkill>(true))
                UnityEngine.Object.DestroyImmediate(skill);
        }

        /// <summary>
        /// Adds the body's skill slot for skillSlot with a new, empty skill family; the variants
        /// are added with AddPrimarySkills and the like.
        /// </summary>
        internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot skillSlot)
        {
            // The SkillLocator must be on the root object itself; if it is missing, skillLocator
            // is null and the switch below throws for the four handled slots.
            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // A SkillSlot enum concatenates as its name, so for a body named XBody and Primary the
            // family is named "XBodyPrimaryFamily".
            family.name = bodyPrefab.name + skillSlot + "Family";
            // An empty array rather than null, so AddSkillsToFamily can read Length and resize it.
            family.variants = new SkillFamily.Variant[0];
            skill.skillFamily = family;

            // Any slot value other than these four leaves the locator unchanged, so the
            // Add...Skills methods can't reach that family.
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }

            Content.AddSkillFamily(family);
            return skill;
        }

        internal static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        /// <summary>
        /// A skill def of type T with every setting of skillDefInfo, registered with the game.
        /// </summary>
        internal static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();

            // The asset name and the skill's own name are both set to skillName.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            Content.AddSkillDef(skillDef);
            return skillDef;
        }

        internal static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            // The primary slot must already exist from CreateGenericSkillWithSkillFamily;
            // otherwise primary is null and this throws.
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        internal static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        internal static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        internal static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        /// <summary>
        /// Appends the skills as the family's next variants; the first variant is the default.
        /// </summary>
        private static void AddSkillsToFamily(SkillFamily family, SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                // Array.Resize builds a new array, and ref stores it back in the field. From an
                // empty family, two defs give lengths 1 then 2, with the first def at index 0.
                Array.Resize(ref family.variants, family.variants.Length + 1);
                family.variants[family.variants.Length - 1] = new SkillFamily.Variant { skillDef = skillDef };
            }
        }
    }
}
