// Stand-in for the host: the game's OrbManager (the game can't be had here).
namespace RoR2.Orbs
{
    public partial class OrbManager : UnityEngine.MonoBehaviour
    {
    }
}
