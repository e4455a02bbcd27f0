// Stand-in for the host: UnityEngine's Avatar (the engine can't be had here).
namespace UnityEngine
{
    // A data holder: the rig description an animator names.
    public partial class Avatar : Object
    {
    }
}
