// Stand-in for the host: the game's ItemIndex (the game can't be had here).
namespace RoR2
{
    public enum ItemIndex
    {
        None = -1,
    }
}
