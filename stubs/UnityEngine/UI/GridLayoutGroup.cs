// Stand-in for the host: UnityEngine's GridLayoutGroup (the engine can't be had here).
namespace UnityEngine.UI
{
    public partial class GridLayoutGroup : MonoBehaviour
    {
    }
}
