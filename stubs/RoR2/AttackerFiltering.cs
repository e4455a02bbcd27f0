// Stand-in for the host: the game's AttackerFiltering, whether an attack may hit its own attacker (the game can't be had here).
namespace RoR2
{
    public enum AttackerFiltering
    {
        Default,
        AlwaysHit,
        NeverHitSelf,
        AlwaysHitSelf
    }
}
