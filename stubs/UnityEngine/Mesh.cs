// Stand-in for the host: UnityEngine's Mesh, a holder of vertices, uvs, triangles, bounds and skinning data (the engine can't be had here).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector2[] m_UV = new Vector2[0];
        private int[] m_Triangles = new int[0];
        internal Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        internal BoneWeight[] m_BoneWeights = new BoneWeight[0];
        internal List<string> m_BlendShapes = new List<string>();

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }

        // The arrays go in and out as copies, as the engine hands them.
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set => m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
        }

        // An array of another length than the vertices is refused, as the engine does.
        public Vector2[] uv
        {
            get => (Vector2[])m_UV.Clone();
            set
            {
                value = value ?? new Vector2[0];
                if (value.Length != 0 && value.Length != m_Vertices.Length)
                {
                    Debug.LogError("Mesh.uv is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                    return;
                }
                m_UV = (Vector2[])value.Clone();
            }
        }

        // Indices must come in threes and name existing vertices, or the engine refuses them.
        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set
            {
                value = value ?? new int[0];
                if (value.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                foreach (int i in value)
                {
                    if (i < 0 || i >= m_Vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                m_Triangles = (int[])value.Clone();
                if (m_Vertices.Length > 0) RecalculateBounds();
            }
        }

        public Matrix4x4[] bindposes => (Matrix4x4[])m_Bindposes.Clone();
        public BoneWeight[] boneWeights => (BoneWeight[])m_BoneWeights.Clone();

        /// <summary>The box around the vertices (empty at the origin when there are none).</summary>
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>The index of the blend shape of that name, -1 when the mesh has none.</summary>
        public int GetBlendShapeIndex(string blendShapeName) => m_BlendShapes.IndexOf(blendShapeName);
    }
}
