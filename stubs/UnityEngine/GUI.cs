// Stand-in for the host: UnityEngine's immediate-mode GUI; its state is kept and nothing is drawn (the engine can't be had here).
namespace UnityEngine
{
    public static partial class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }
}
