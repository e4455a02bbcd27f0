// Stand-in for the host: the game's Idle, the resting state of a machine with nothing to do (the game can't be had here).
namespace EntityStates
{
    public partial class Idle : EntityState
    {
    }
}
