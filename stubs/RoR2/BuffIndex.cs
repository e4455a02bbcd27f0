// Stand-in for the host: the game's BuffIndex (the game can't be had here).
namespace RoR2
{
    public enum BuffIndex
    {
        None = -1,
    }
}
