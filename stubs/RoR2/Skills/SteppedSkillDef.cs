// Stand-in for the host: the game's SteppedSkillDef, a skill whose presses go through numbered steps (the game can't be had here).
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    // Each activation hands the state its step (through IStepSetter) and moves on to the next one, wrapping
    // after stepCount. When the slot stays ready but unused for longer than stepGraceDuration, it starts over.
    public partial class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        private sealed class InstanceData
        {
            public int step;
            public float stepResetTimer;
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        internal override object OnAssigned(GenericSkill skillSlot) => new InstanceData();

        internal override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter && skillSlot.skillInstanceData is InstanceData data) setter.SetStep(data.step);
            return state;
        }

        internal override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (!(skillSlot.skillInstanceData is InstanceData data)) return;
            data.step++;
            if (data.step >= stepCount) data.step = 0;
        }

        internal override void OnFixedUpdate(GenericSkill skillSlot)
        {
            base.OnFixedUpdate(skillSlot);
            if (!(skillSlot.skillInstanceData is InstanceData data)) return;
            data.stepResetTimer = skillSlot.CanExecute() ? data.stepResetTimer + Time.fixedDeltaTime : 0f;
            if (data.stepResetTimer > stepGraceDuration) data.step = 0;
        }
    }
}
