// Stand-in for the host: UnityEngine.UI's LayoutElement (the engine can't be had here).
namespace UnityEngine.UI
{
    // A data holder: what a layout group should do with this element.
    public partial class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
    }
}
