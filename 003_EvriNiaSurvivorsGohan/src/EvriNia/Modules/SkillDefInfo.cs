using EvriNia.Modules.Survivors;
using EntityStates;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;
using On;
using UnityEngine.Networking;
using static EvriNia.Modules.Skills;

namespace EvriNia.Modules
{
    //used for adding SkillDefs in survivor creation
    internal class SkillDefInfo
    {
        public string skillName; //name of the object, doesnt really matter
        public string skillNameToken; //name that appears ingame
        public string skillDescriptionToken; //description that appears ingame
        /// <summary>
        /// Defaults to an empty array, so the tokens are never null unless assigned.
        /// </summary>
        public string[] keywordTokens = Array.Empty<string>();

        public Sprite skillIcon; //icon that appears ingame
        public SerializableEntityStateType activationState; //the state that runs when you activate the skill
        public string activationStateMachineName; //name of the statemachine used to switch states
        public InterruptPriority interruptPriority; //when you would be able to cancel the skill with like roll or sprint

        public float baseRechargeInterval; //base cooldown
        public int baseMaxStock = 1; //maximum skill stock
        public int rechargeStock = 1; //stock regained after recharging one stock. used for rechargeable utilities like roll
        public int requiredStock = 1; //stock needed to cast
        public int stockToConsume = 1; //stock consumed

        public bool resetCooldownTimerOnUse = false;
        public bool dontAllowPastMaxStocks = false; //should skill be allowed to have more stock than its max
        public bool fullRestockOnAssign = true; //should all stocks be refilled when skill is assigned
        public bool beginSkillCooldownOnSkillEnd = false; //should skill start recharge on cast, or once animation is finished
        public bool isCombatSkill = true;
        public bool mustKeyPress = false; //demands tapping skill button repeatedly rather than holding
        public bool cancelSprintingOnActivation = true;
        public bool canceledFromSprinting = false;
        public bool forceSprintDuringState = false;

        /// <summary>
        /// Keeps the field initializers, so stocks start at 1 and sprinting is cancelled on
        /// activation.
        /// </summary>
        public SkillDefInfo()
        {

        }
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon, SerializableEntityStateType activationState, string activationStateMachineName = "Weapon", bool agile = false)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // Agile skills let the user keep sprinting.
            this.cancelSprintingOnActivation = !agile;

            // Only agile skills get a keyword; otherwise the empty default remains.
            if (agile) this.keywordTokens = new string[] { "KEYWORD_AGILE" };

            this.interruptPriority = InterruptPriority.Any;
            this.isCombatSkill = true;
            this.baseRechargeInterval = 0f;
            // Unlike the field defaults of 1, this constructor makes activation neither require
            // nor spend a stock.
            this.requiredStock = 0;
            this.stockToConsume = 0;
        }
    }
}
