// Stand-in for the host: the game's HGTextMeshProUGUI, its kind of UI text (the game can't be had here).
namespace RoR2.UI
{
    public partial class HGTextMeshProUGUI : TMPro.TextMeshProUGUI
    {
    }
}
