// Stand-in for the host: the game's DamageColorIndex (the game can't be had here).
namespace RoR2
{
    public enum DamageColorIndex : byte
    {
        Default,
    }
}
