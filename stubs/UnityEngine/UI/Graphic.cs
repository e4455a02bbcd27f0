// Stand-in for the host: UnityEngine.UI's Graphic (the engine can't be had here).
namespace UnityEngine.UI
{
    // A UI element with a colour that builds its mesh in OnPopulateMesh: once marked dirty (it starts so), the
    // mesh is rebuilt with a fresh VertexHelper at LateUpdate, or when the host asks (Rebuild). The last mesh
    // is kept for the host to look at (mesh); nothing is drawn.
    public partial class Graphic : MonoBehaviour
    {
        private Color m_Color = Color.white;
        private Material m_Material;
        private bool m_VerticesDirty = true;

        // The mesh the last rebuild made (host side).
        internal VertexHelper mesh;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        // A graphic lives on a RectTransform (Unity adds one with the graphic).
        public RectTransform rectTransform
        {
            get
            {
                if (gameObject == null) return null;
                return transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
            }
        }

        public virtual void SetVerticesDirty() => m_VerticesDirty = true;

        public virtual void SetAllDirty() => SetVerticesDirty();

        // No pixel snapping in the stand-in: the rect itself.
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default;

        // The plain graphic: one quad over its rect in its colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // Builds the mesh now if it is dirty (host side; the frame loop does it at LateUpdate).
        internal void Rebuild()
        {
            if (!m_VerticesDirty) return;
            m_VerticesDirty = false;
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            mesh = vh;
        }

        private void LateUpdate() => Rebuild();
    }
}
