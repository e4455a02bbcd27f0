// Stand-in for the host: UnityEngine's Renderer, a holder of materials and draw settings; nothing is drawn (the engine can't be had here).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private MaterialPropertyBlock m_Block;   // a copy of the block last set, never changed in place

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        // The first material slot; setting it keeps only that slot filled when there was none.
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
            }
        }

        // A copy of the slots, both ways, as the engine hands them.
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        // The renderer's own copy of its first material, made the first time it is asked for (named
        // "<name> (Instance)"), so that changing it leaves the shared material as it was.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared == null) return null;
                if (shared.m_InstanceOwner == this) return shared;
                var copy = new Material(shared) { name = shared.name + " (Instance)", m_InstanceOwner = this };
                sharedMaterial = copy;
                return copy;
            }
            set => sharedMaterial = value;
        }

        /// <summary>Fills the block with the renderer's values (emptied when none were set).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.m_Values.Clear();
            if (m_Block != null) properties.m_Values.AddRange(m_Block.m_Values);
        }

        /// <summary>The renderer takes a copy of the block's values; null clears them.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_Block = null;
                return;
            }
            m_Block = new MaterialPropertyBlock();
            m_Block.m_Values.AddRange(properties.m_Values);
        }
    }
}
