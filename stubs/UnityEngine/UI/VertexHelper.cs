// Stand-in for the host: UnityEngine.UI's VertexHelper (the engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    // Collects a graphic's mesh: its vertices and the triangles over them (three indices each).
    public partial class VertexHelper
    {
        internal readonly List<UIVertex> vertices = new List<UIVertex>();
        internal readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
            => vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });

        public void AddVert(UIVertex v) => vertices.Add(v);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }
    }
}
