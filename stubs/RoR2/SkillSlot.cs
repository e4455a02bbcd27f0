// Stand-in for the host: the game's SkillSlot, which of a body's skill buttons a skill sits on (the game can't be had here).
namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }
}
