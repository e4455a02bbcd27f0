// Stand-in for the host: UnityEngine's BoxCollider (the engine can't be had here).
namespace UnityEngine
{
    public partial class BoxCollider : Collider
    {
    }
}
