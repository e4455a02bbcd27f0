// Stand-in for the host: UnityEngine's Light, a holder of its kind, color, intensity and range; nothing is lit (the engine can't be had here).
namespace UnityEngine
{
    public enum LightType { Point = 2 }
    public enum LightShadows { None = 0 }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; } = LightShadows.None;
    }
}
