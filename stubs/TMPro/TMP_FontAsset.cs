// Stand-in for the host: TextMeshPro's TMP_FontAsset (the engine's text package can't be had here).
namespace TMPro
{
    // A data holder: a named font the texts refer to.
    public partial class TMP_FontAsset : UnityEngine.ScriptableObject
    {
    }
}
