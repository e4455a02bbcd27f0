/*
 * An empty entity state that any other state may interrupt.
 */
using EntityStates;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    public class GohanFlying : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }
    }
}
