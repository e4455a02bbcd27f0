// Stand-in for the host: UnityEngine.UI's Image (the engine can't be had here).
namespace UnityEngine.UI
{
    // A graphic showing a sprite: its quad covers the rect, cut to fillAmount when filled along an axis.
    public partial class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3,
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4,
        }

        private Sprite m_Sprite;
        private Type m_Type;
        private FillMethod m_FillMethod = FillMethod.Radial360;
        private float m_FillAmount = 1f;
        private bool m_PreserveAspect;

        public Sprite sprite
        {
            get => m_Sprite;
            set { m_Sprite = value; SetAllDirty(); }
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set { m_PreserveAspect = value; SetVerticesDirty(); }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            if (m_PreserveAspect && m_Sprite != null && m_Sprite.rect.height > 0f && r.height > 0f)
            {
                // Shrinks one side around the pivot so the rect has the sprite's aspect.
                float aspect = m_Sprite.rect.width / m_Sprite.rect.height;
                Vector2 pivot = rectTransform.pivot;
                if (r.width / r.height > aspect)
                {
                    float w = r.height * aspect;
                    r.x += (r.width - w) * pivot.x;
                    r.width = w;
                }
                else
                {
                    float h = r.width / aspect;
                    r.y += (r.height - h) * pivot.y;
                    r.height = h;
                }
            }
            vh.Clear();
            float u = 1f, v = 1f;
            if (m_Type == Type.Filled)
            {
                if (m_FillAmount <= 0f) return;
                // Radial fills are shown whole: only the axis fills are cut.
                if (m_FillMethod == FillMethod.Horizontal) { r.width *= m_FillAmount; u = m_FillAmount; }
                else if (m_FillMethod == FillMethod.Vertical) { r.height *= m_FillAmount; v = m_FillAmount; }
            }
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, v));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(u, v));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(u, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }
}
