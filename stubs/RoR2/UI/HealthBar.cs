// Stand-in for the host: the game's HealthBar, the HUD's bar showing the body's health (the game can't be had here).
namespace RoR2.UI
{
    public partial class HealthBar : UnityEngine.MonoBehaviour
    {
    }
}
