// Stand-in for the host: the game's AimAnimator, which turns a character model toward where its body aims (the game can't be had here).
namespace RoR2
{
    public partial class AimAnimator : UnityEngine.MonoBehaviour
    {
    }
}
