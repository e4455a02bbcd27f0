// Stand-in for the host: the game's BaseSkillState, a state started by a skill slot (the game can't be had here).
using RoR2;

namespace EntityStates
{
    public partial class BaseSkillState : BaseState
    {
        // The slot whose skill started this state (set when the skill activates it).
        public GenericSkill activatorSkillSlot { get; set; }

        // Whether the button of that slot is held, on the peer that reads the inputs.
        protected bool IsKeyDownAuthority()
        {
            if (!skillLocator || !inputBank || !activatorSkillSlot) return false;
            switch (skillLocator.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return inputBank.skill1.down;
                case SkillSlot.Secondary: return inputBank.skill2.down;
                case SkillSlot.Utility: return inputBank.skill3.down;
                case SkillSlot.Special: return inputBank.skill4.down;
                default: return false;
            }
        }
    }
}
