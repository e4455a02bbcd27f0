// Stand-in for the host: TextMeshPro's TextMeshProUGUI (the engine's text package can't be had here).
namespace TMPro
{
    // Text on a UI canvas.
    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
