// Stand-in for the host: UnityEngine's Screen, a fixed 1920x1080 window (the engine can't be had here).
namespace UnityEngine
{
    public static partial class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
