// Stand-in for the host: UnityEngine's MaterialPropertyBlock, values that a renderer lays over its materials (the engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class MaterialPropertyBlock
    {
        internal List<ShaderValue> m_Values = new List<ShaderValue>();

        public void SetColor(string name, Color value) => ShaderValue.Set(m_Values, ShaderValue.OfVector(name, value, true));
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public void SetVector(string name, Vector4 value) => ShaderValue.Set(m_Values, ShaderValue.OfVector(name, value, false));
    }
}
