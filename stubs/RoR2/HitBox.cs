// Stand-in for the host: the game's HitBox, a box (its transform's position, rotation and scale) that melee attacks cover (the game can't be had here).
namespace RoR2
{
    public partial class HitBox : UnityEngine.MonoBehaviour
    {
    }
}
