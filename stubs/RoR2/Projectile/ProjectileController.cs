// Stand-in for the host: the game's ProjectileController (the game can't be had here).
namespace RoR2.Projectile
{
    public partial class ProjectileController : UnityEngine.MonoBehaviour
    {
    }
}
