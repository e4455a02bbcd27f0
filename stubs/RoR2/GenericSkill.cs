// Stand-in for the host: the game's skill slot, which holds a skill family and its chosen variant (the game can't be had here).
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    // Holds the chosen variant's SkillDef, its stock and its recharge. Recharge runs each tick: the stock
    // refills by rechargeStock every baseRechargeInterval x the body's cooldownScale seconds (at least 0.5 s,
    // unless the base interval is shorter).
    public partial class GenericSkill : MonoBehaviour
    {
        [SerializeField]
        private SkillFamily _skillFamily;

        public SkillFamily skillFamily
        {
            get => _skillFamily;
            set => _skillFamily = value;
        }

        public SkillDef skillDef { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }
        public CharacterBody characterBody { get; private set; }

        public int stock;
        public float rechargeStopwatch;

        // The skill kind's own per-slot data (SteppedSkillDef's step).
        internal object skillInstanceData;

        public int maxStock => skillDef ? skillDef.baseMaxStock : 1;

        public SerializableEntityStateType activationState => skillDef ? skillDef.activationState : default(SerializableEntityStateType);

        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;

        public bool beginSkillCooldownOnSkillEnd => skillDef && skillDef.beginSkillCooldownOnSkillEnd;

        // The body's cooldown multiplier, from its stats.
        internal float cooldownScale => characterBody ? characterBody.cooldownScale : 1f;

        internal float finalRechargeInterval
            => skillDef ? Mathf.Min(skillDef.baseRechargeInterval, Mathf.Max(0.5f, skillDef.baseRechargeInterval * cooldownScale)) : 0f;

        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            if (_skillFamily) SelectVariant((int)_skillFamily.defaultVariantIndex);
        }

        private void FixedUpdate()
        {
            if (skillDef) skillDef.OnFixedUpdate(this);
        }

        // The loadout's pick: variant index of the family becomes the slot's skill, fully stocked.
        internal void SelectVariant(int index)
        {
            if (!_skillFamily || index < 0 || index >= _skillFamily.variants.Length) return;
            skillDef = _skillFamily.variants[index].skillDef;
            stateMachine = skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;
            skillInstanceData = skillDef ? skillDef.OnAssigned(this) : null;
            rechargeStopwatch = 0f;
            stock = skillDef && skillDef.fullRestockOnAssign ? maxStock : 0;
        }

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public void OnExecute() => skillDef.OnExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            OnExecute();
            return true;
        }

        // Runs the recharge by dt seconds (held while the skill's own state runs, for skills that cool down
        // only once it ends).
        public void RunRecharge(float dt)
        {
            if (!skillDef || stock >= maxStock) return;
            bool inOwnState = stateMachine && stateMachine.state != null
                              && stateMachine.state.GetType() == activationState.stateType;
            if (!beginSkillCooldownOnSkillEnd || !inOwnState) rechargeStopwatch += dt;
            if (rechargeStopwatch < finalRechargeInterval) return;
            rechargeStopwatch -= finalRechargeInterval;
            stock = Mathf.Min(stock + skillDef.rechargeStock, maxStock);
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }
    }
}
