// Stand-in for the host: UnityEngine's LineRenderer, a holder of the line's points, width and colors (the engine can't be had here).
namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1 }
    public enum LineTextureMode { Stretch = 0 }

    public partial class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        private Gradient m_ColorGradient = new Gradient();

        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;

        // Changing the count keeps the points that remain; new ones are at the origin.
        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, Mathf.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        // A copy both ways, as the engine hands it.
        public Gradient colorGradient
        {
            get => m_ColorGradient.Copy();
            set => m_ColorGradient = value != null ? value.Copy() : new Gradient();
        }

        // The colors at the ends are the gradient's first and last keys.
        public Color startColor
        {
            get => m_ColorGradient.Evaluate(0f);
            set => SetEnds(value, endColor);
        }

        public Color endColor
        {
            get => m_ColorGradient.Evaluate(1f);
            set => SetEnds(startColor, value);
        }

        private void SetEnds(Color start, Color end)
        {
            var g = new Gradient { mode = m_ColorGradient.mode };
            g.SetKeys(new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                      new[] { new GradientAlphaKey(start.a, 0f), new GradientAlphaKey(end.a, 1f) });
            m_ColorGradient = g;
        }
    }
}
