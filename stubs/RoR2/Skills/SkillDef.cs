// Stand-in for the host: the game's skill definition (the game can't be had here).
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    // What a skill slot does when activated: which state it puts on which machine with what priority, and its
    // stock and cooldown rules. The per-slot logic is in the virtual methods, which SteppedSkillDef extends.
    public partial class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation = true;
        public bool canceledFromSprinting;
        public bool forceSprintDuringState;

        // The slot's own data for this skill (null unless a kind of skill keeps some).
        internal virtual object OnAssigned(GenericSkill skillSlot) => null;

        internal virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        internal virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        internal virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(activationState.stateType);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }

        // Puts the activation state on the slot's machine and spends the stock.
        internal virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            CharacterBody body = skillSlot.characterBody;
            if (cancelSprintingOnActivation && body) body.isSprinting = false;
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
            if (body) body.OnSkillActivated(skillSlot);
        }

        internal virtual void OnFixedUpdate(GenericSkill skillSlot)
        {
            skillSlot.RunRecharge(Time.fixedDeltaTime);
            EntityStateMachine machine = skillSlot.stateMachine;
            CharacterBody body = skillSlot.characterBody;
            if (canceledFromSprinting && body && body.isSprinting && machine && machine.state != null
                && machine.state.GetType() == activationState.stateType)
                machine.SetNextStateToMain();
        }
    }
}
