// Stand-in for the host: the game's CharacterBody, the part the entity states use (the game can't be had here).
namespace RoR2
{
    public partial class CharacterBody
    {
        // Seconds left for which the main state turns the body to face its aim (StartAimMode sets it).
        internal float aimModeTimer;

        internal void SetAimTimer(float duration)
        {
            if (duration > aimModeTimer) aimModeTimer = duration;
        }
    }
}
