// Stand-in for the host: the game's InterruptPriority, how hard a state is to interrupt (the game can't be had here).
namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }
}
