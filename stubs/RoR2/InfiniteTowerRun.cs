// Stand-in for the host: the game's InfiniteTowerRun, the wave-based kind of run (the game can't be had here).
namespace RoR2
{
    public partial class InfiniteTowerRun : Run
    {
    }
}
