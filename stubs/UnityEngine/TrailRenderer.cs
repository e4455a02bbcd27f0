// Stand-in for the host: UnityEngine's TrailRenderer, a holder of the trail's settings (the engine can't be had here).
namespace UnityEngine
{
    public partial class TrailRenderer : Renderer
    {
        private Gradient m_ColorGradient = new Gradient();

        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public int numCapVertices { get; set; }
        public bool emitting { get; set; } = true;

        // A copy both ways, as the engine hands it.
        public Gradient colorGradient
        {
            get => m_ColorGradient.Copy();
            set => m_ColorGradient = value != null ? value.Copy() : new Gradient();
        }
    }
}
