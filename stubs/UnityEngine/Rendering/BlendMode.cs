// Stand-in for the host: UnityEngine.Rendering's BlendMode (the engine can't be had here).
namespace UnityEngine.Rendering
{
    public enum BlendMode { One = 1, SrcAlpha = 5 }
}
