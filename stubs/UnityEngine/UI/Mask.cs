// Stand-in for the host: UnityEngine.UI's Mask (the engine can't be had here).
namespace UnityEngine.UI
{
    // A data holder: clips the graphics below it in Unity; the stand-in draws nothing, so it keeps its flag.
    public partial class Mask : MonoBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }
}
