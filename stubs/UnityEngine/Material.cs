// Stand-in for the host: UnityEngine's Material, a holder of a shader and the values set on it (the engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        private Shader m_Shader;
        // Lists (not dictionaries) so that Instantiate's copy of a material has values of its own.
        private List<ShaderValue> m_Values = new List<ShaderValue>();
        private List<string> m_Keywords = new List<string>();
        private int m_RenderQueue = -1;   // -1: the shader's queue
        internal Renderer m_InstanceOwner;  // the renderer whose own copy (Renderer.material) this is

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of the material: its name, shader, values, keywords and queue.</summary>
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Values = new List<ShaderValue>(source.m_Values);
            m_Keywords = new List<string>(source.m_Keywords);
            m_RenderQueue = source.m_RenderQueue;
            name = source.name;
        }

        // Setting a shader keeps the values set so far and adds the new shader's other properties.
        public Shader shader
        {
            get => m_Shader;
            set
            {
                m_Shader = value;
                if (value == null) return;
                foreach (ShaderValue declared in value.m_Declared)
                    if (ShaderValue.IndexOf(m_Values, declared.name) < 0) m_Values.Add(declared);
            }
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public int renderQueue
        {
            get => m_RenderQueue >= 0 ? m_RenderQueue : m_Shader ? m_Shader.m_RenderQueue : 2000;
            set => m_RenderQueue = value;
        }

        // Whether the material has the property: its shader declares it or a value was set on it.
        public bool HasProperty(string name) => ShaderValue.IndexOf(m_Values, name) >= 0;

        public void SetColor(string name, Color value) => ShaderValue.Set(m_Values, ShaderValue.OfVector(name, value, true));
        public void SetVector(string name, Vector4 value) => ShaderValue.Set(m_Values, ShaderValue.OfVector(name, value, false));
        public void SetFloat(string name, float value) => ShaderValue.Set(m_Values, ShaderValue.OfFloat(name, value));
        public void SetTexture(string name, Texture value) => ShaderValue.Set(m_Values, ShaderValue.OfTexture(name, value));

        // Colors and vectors share their values, as in the engine; a missing property reads as zero.
        public Color GetColor(string name) => ShaderValue.TryGet(m_Values, name, out ShaderValue v) ? (Color)v.vector : default;

        public Texture GetTexture(string name) => ShaderValue.TryGet(m_Values, name, out ShaderValue v) ? v.texture : null;

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
    }
}
