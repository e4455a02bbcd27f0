// Stand-in for the host: UnityEngine's Shader, a named holder of the properties its materials carry (the engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly List<string> idNames = new List<string>();

        // The properties the shader declares, with their default values; a material made with the
        // shader starts with these.
        internal readonly List<ShaderValue> m_Declared = new List<ShaderValue>();
        internal int m_RenderQueue = 2000;

        static Shader()
        {
            Find("Standard").DeclareColor("_Color", Color.white).DeclareTexture("_MainTex")
                .DeclareColor("_EmissionColor", Color.black).DeclareTexture("_EmissionMap").DeclareTexture("_BumpMap");
            Find("Sprites/Default").DeclareColor("_Color", Color.white).DeclareTexture("_MainTex").m_RenderQueue = 3000;
        }

        /// <summary>The shader of that name; the stand-in makes a shader the first time a name is asked for.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!byName.TryGetValue(name, out Shader shader) || !shader)
            {
                shader = new Shader { name = name };
                byName[name] = shader;
            }
            return shader;
        }

        /// <summary>One id per property name, the same for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = idNames.Count;
                ids[name] = id;
                idNames.Add(name);
            }
            return id;
        }

        internal static string IdToName(int id) => id >= 0 && id < idNames.Count ? idNames[id] : "";

        // For the host's content: the properties a shader has (so that materials report HasProperty).
        internal Shader DeclareColor(string property, Color value) => Declare(ShaderValue.OfVector(property, value, true));
        internal Shader DeclareTexture(string property) => Declare(ShaderValue.OfTexture(property, null));

        private Shader Declare(ShaderValue value)
        {
            ShaderValue.Set(m_Declared, value);
            return this;
        }
    }

    // One named value of a material or property block. Kept in lists of structs, so that the engine's
    // copying of objects (Instantiate) copies them by value.
    internal struct ShaderValue
    {
        internal enum Kind { Float, Vector, Texture }

        internal string name;
        internal Kind kind;
        internal bool isColor;
        internal float number;
        internal Vector4 vector;
        internal Texture texture;

        internal static ShaderValue OfFloat(string name, float value) => new ShaderValue { name = name, kind = Kind.Float, number = value };
        internal static ShaderValue OfVector(string name, Vector4 value, bool isColor) => new ShaderValue { name = name, kind = Kind.Vector, vector = value, isColor = isColor };
        internal static ShaderValue OfTexture(string name, Texture value) => new ShaderValue { name = name, kind = Kind.Texture, texture = value };

        internal static int IndexOf(List<ShaderValue> values, string name)
        {
            for (int i = 0; i < values.Count; i++) if (values[i].name == name) return i;
            return -1;
        }

        internal static void Set(List<ShaderValue> values, ShaderValue value)
        {
            int i = IndexOf(values, value.name);
            if (i >= 0) values[i] = value;
            else values.Add(value);
        }

        internal static bool TryGet(List<ShaderValue> values, string name, out ShaderValue value)
        {
            int i = IndexOf(values, name);
            value = i >= 0 ? values[i] : default;
            return i >= 0;
        }
    }
}
