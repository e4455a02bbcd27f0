// Stand-in for the host: UnityEngine's SkinnedMeshRenderer, a mesh with bones and blend shape weights; BakeMesh skins the vertices as the engine does (the engine can't be had here).
namespace UnityEngine
{
    public partial class SkinnedMeshRenderer : Renderer
    {
        private float[] m_BlendShapeWeights = new float[0];

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index < 0) return;
            if (index >= m_BlendShapeWeights.Length) System.Array.Resize(ref m_BlendShapeWeights, index + 1);
            m_BlendShapeWeights[index] = value;
        }

        /// <summary>Puts the mesh as posed now into the given mesh, in this renderer's local space:
        /// each vertex moved by its bones (bone matrix times bind pose, by weight). useScale false leaves
        /// the renderer's own scale out.</summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            Mesh source = sharedMesh;
            if (mesh == null || source == null) return;
            Vector3[] verts = source.vertices;
            BoneWeight[] weights = source.m_BoneWeights;
            Matrix4x4[] bindposes = source.m_Bindposes;
            Transform[] boneList = bones;
            if (weights.Length == verts.Length && boneList != null && boneList.Length > 0 && bindposes.Length >= boneList.Length)
            {
                Matrix4x4 toLocal = useScale ? transform.worldToLocalMatrix
                                             : Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                var skin = new Matrix4x4[boneList.Length];
                for (int b = 0; b < boneList.Length; b++)
                    skin[b] = boneList[b] ? toLocal * boneList[b].localToWorldMatrix * bindposes[b] : Matrix4x4.identity;
                for (int i = 0; i < verts.Length; i++)
                {
                    BoneWeight w = weights[i];
                    Vector3 v = verts[i];
                    verts[i] = Skin(skin, w.boneIndex0, w.weight0, v) + Skin(skin, w.boneIndex1, w.weight1, v)
                             + Skin(skin, w.boneIndex2, w.weight2, v) + Skin(skin, w.boneIndex3, w.weight3, v);
                }
            }
            mesh.vertices = verts;
            mesh.uv = source.uv;
            mesh.triangles = source.triangles;
        }

        private static Vector3 Skin(Matrix4x4[] skin, int bone, float weight, Vector3 v)
            => weight == 0f || bone < 0 || bone >= skin.Length ? Vector3.zero : skin[bone].MultiplyPoint3x4(v) * weight;
    }
}
