// Stand-in for the host: UnityEngine.UI's MaskableGraphic (the engine can't be had here).
namespace UnityEngine.UI
{
    // A graphic a Mask above it may clip; the stand-in draws nothing, so there is nothing to clip.
    public partial class MaskableGraphic : Graphic
    {
    }
}
