// Stand-in for the host: UnityEngine.Rendering's IndexFormat (the engine can't be had here).
namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
