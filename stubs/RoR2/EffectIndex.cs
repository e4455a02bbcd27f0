// Stand-in for the host: the game's EffectIndex, an effect's place in the effect catalog (the game can't be had here).
namespace RoR2
{
    public enum EffectIndex
    {
        Invalid = -1
    }
}
