// Stand-in for the host: UnityEngine's AssetBundle, read from the stand-in's own plain text format (the engine can't be had here).
//
// The bundle file is plain text, one entry a line; '#' starts a comment line, blank lines are skipped.
// Asset lines start at column 0:
//   sprite NAME                 a blank 4x4 sprite (and its texture) named NAME
//   texture NAME                a blank 4x4 texture named NAME
//   material NAME SHADER...     a material NAME with the shader of that name (the rest of the line, spaces allowed)
//   mesh NAME [blendShapes=a,b] an empty mesh NAME, with blend shapes of those names
//   prefab NAME                 a prefab NAME; the indented lines below it make up its hierarchy:
//     object NAME [key=value]...      a child game object of the nearest object above with less indent
//                                      (keys: active=false, any public property of GameObject, e.g. layer, tag,
//                                      else of its Transform, e.g. localPosition=0,1,0)
//     component TYPE [key=value]...   a component on the nearest object above with less indent; TYPE is the
//                                      full type name (Namespace.Type, Outer+Nested) looked up in the loaded assemblies
//       key=value...                  lines indented below a component line carry more of its settings
// A key names a public field or settable property of the component (inherited ones too); values:
//   string, int, float, bool, enums by name, Vector2/Vector3/Color as x,y[,z[,w]] (Color r,g,b[,a]),
//   an asset of this bundle by name (Material, Mesh, Sprite, Texture...), a Transform or GameObject of the
//   prefab by name (searched in the whole prefab), arrays of these as a comma list (e.g. bones=HIPS,HEAD).
//   A value may be put in double quotes to hold spaces: name="Main Body".
// Component settings are applied after the whole prefab is built, so they can name any object in it.
// A per-type hook (AssetBundle.componentHooks) can take over a key for a component type and its subtypes:
//   RoR2.ChildLocator     NAME=OBJECT         a pair: the name the code finds, the prefab's object of that name
//   UnityEngine.Animator  parameter=NAME:TYPE[:DEFAULT]   TYPE Float, Int, Bool or Trigger (a bool's default 0 / 1)
//                         layer=NAME          a layer of weight 1 after those before ("Base Layer" is there already)
//                         state=NAME[:LENGTH[:loop|once[:SPEED[:EXIT]]]]   a state of the last layer named (the
//                                             first a layer gets is the one it starts in); LENGTH in seconds (0:
//                                             no clip), SPEED its speed parameter, EXIT where a clip played once
//                                             ends (e.g. Kick:0.8:once:Kick.playbackRate:Empty, Charge:1:once:Charge.rate)
//   SkinnedMeshRenderer   bones=A,B...        also gives a sharedMesh without bind poses (set it first) the bones'
//                                             bind poses as they are placed, as the engine's import does
// Prefabs are built under the engine's prefab holder, so their behaviours run no messages until instantiated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        /// <summary>A hook for a key of a component type: true when it has set the value.</summary>
        internal delegate bool ComponentHook(Component component, string key, string value, Build build);

        /// <summary>Hooks by component type, tried before the plain setting of fields and properties;
        /// one for a base type also serves its subtypes.</summary>
        internal static readonly Dictionary<Type, ComponentHook> componentHooks = new Dictionary<Type, ComponentHook>
        {
            [typeof(RoR2.ChildLocator)] = ChildLocatorSetting,
            [typeof(Animator)] = AnimatorSetting,
            [typeof(SkinnedMeshRenderer)] = SkinnedMeshRendererSetting,
        };

        private static bool ChildLocatorSetting(Component component, string key, string value, Build build)
        {
            var locator = (RoR2.ChildLocator)component;
            if (!build.TryParse(value, typeof(Transform), out object found)) { build.Error("no object " + value + " for child " + key); return true; }
            var pairs = new List<RoR2.ChildLocator.NameTransformPair>(locator.transformPairs);
            pairs.Add(new RoR2.ChildLocator.NameTransformPair { name = key, transform = (Transform)found });
            locator.transformPairs = pairs.ToArray();
            return true;
        }

        private static bool AnimatorSetting(Component component, string key, string value, Build build)
        {
            var animator = (Animator)component;
            string[] parts = value.Split(':');
            CultureInfo c = CultureInfo.InvariantCulture;
            switch (key)
            {
                case "layer":
                    animator.AddLayer(value, 1f);
                    return true;
                case "parameter":
                    float start = 0f;
                    if (parts.Length < 2 || !Enum.TryParse(parts[1], out AnimatorControllerParameterType type)
                        || parts.Length > 2 && !float.TryParse(parts[2], NumberStyles.Float, c, out start))
                        build.Error("can't read parameter '" + value + "'");
                    else animator.AddParameter(parts[0], type, start);
                    return true;
                case "state":
                    float length = 0f;
                    if (parts.Length > 1 && !float.TryParse(parts[1], NumberStyles.Float, c, out length)
                        || parts.Length > 2 && parts[2] != "loop" && parts[2] != "once")
                    {
                        build.Error("can't read state '" + value + "'");
                        return true;
                    }
                    string speed = parts.Length > 3 && parts[3].Length > 0 ? parts[3] : null;
                    string exit = parts.Length > 4 && parts[4].Length > 0 ? parts[4] : null;
                    animator.AddState(Math.Max(0, animator.layerCount - 1), parts[0], length, parts.Length < 3 || parts[2] == "loop", speed, exit);
                    return true;
            }
            return false;
        }

        private static bool SkinnedMeshRendererSetting(Component component, string key, string value, Build build)
        {
            if (key != "bones") return false;
            var renderer = (SkinnedMeshRenderer)component;
            if (!build.TryParse(value, typeof(Transform[]), out object bones)) { build.Error("can't find the bones " + value); return true; }
            renderer.bones = (Transform[])bones;
            Mesh mesh = renderer.sharedMesh;
            if (mesh != null && mesh.m_Bindposes.Length == 0)
            {
                // A bind pose takes the renderer's space to the bone's, as the bone is placed now.
                mesh.m_Bindposes = new Matrix4x4[renderer.bones.Length];
                for (int i = 0; i < renderer.bones.Length; i++)
                    mesh.m_Bindposes[i] = renderer.bones[i].worldToLocalMatrix * renderer.transform.localToWorldMatrix;
            }
            return true;
        }

        /// <summary>The bundle at the path, or null (with the engine's error) when it can't be read.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            new Build(bundle, path).Read(File.ReadAllLines(path));
            return bundle;
        }

        /// <summary>The asset of that name (the case ignored) and type; null when the bundle has none.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            foreach (Object asset in assets)
                if (asset && asset is T found && string.Equals(asset.name, name, StringComparison.OrdinalIgnoreCase)) return found;
            return null;
        }

        internal Object FindAsset(string name, Type type)
        {
            foreach (Object asset in assets)
                if (asset && type.IsInstanceOfType(asset) && asset.name == name) return asset;
            return null;
        }

        /// <summary>The reading of one bundle file; handed to the component hooks.</summary>
        internal sealed class Build
        {
            internal readonly AssetBundle bundle;
            private readonly string path;
            internal int line;                       // the line being read (1-based), for messages
            internal GameObject prefab;              // the prefab being built
            private readonly List<(Component component, string key, string value, int line)> settings
                = new List<(Component, string, string, int)>();

            internal Build(AssetBundle bundle, string path)
            {
                this.bundle = bundle;
                this.path = path;
            }

            internal void Error(string message) => Debug.LogError(path + "(" + line + "): " + message);

            internal void Read(string[] lines)
            {
                var stack = new List<(int indent, Transform transform)>();
                Component lastComponent = null;      // the component whose settings an indented key=value line goes on with
                int lastComponentIndent = 0;
                for (int i = 0; i < lines.Length; i++)
                {
                    line = i + 1;
                    string raw = lines[i];
                    string text = raw.Trim();
                    if (text.Length == 0 || text.StartsWith("#", StringComparison.Ordinal)) continue;
                    int indent = raw.Length - raw.TrimStart().Length;
                    List<string> words = Split(text);
                    string kind = words[0];

                    if (lastComponent != null && indent > lastComponentIndent && kind.IndexOf('=') > 0)
                    {
                        foreach (var (key, value) in Pairs(words, 0)) settings.Add((lastComponent, key, value, line));
                        continue;
                    }
                    lastComponent = null;

                    if (indent == 0)
                    {
                        FinishPrefab();
                        stack.Clear();
                        if (words.Count < 2) { Error("'" + kind + "' needs a name"); continue; }
                        string name = words[1];
                        switch (kind)
                        {
                            case "sprite":
                                var texture = new Texture2D(4, 4) { name = name };
                                Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
                                sprite.name = name;
                                bundle.assets.Add(sprite);
                                bundle.assets.Add(texture);
                                break;
                            case "texture":
                                bundle.assets.Add(new Texture2D(4, 4) { name = name });
                                break;
                            case "material":
                                string shader = text.Substring(text.IndexOf(name, kind.Length, StringComparison.Ordinal) + name.Length).Trim();
                                if (shader.Length == 0) { Error("material " + name + " needs a shader name"); continue; }
                                bundle.assets.Add(new Material(Shader.Find(shader)) { name = name });
                                break;
                            case "mesh":
                                var mesh = new Mesh { name = name };
                                foreach (var (key, value) in Pairs(words, 2))
                                {
                                    if (key == "blendShapes") mesh.m_BlendShapes.AddRange(value.Split(','));
                                    else Error("mesh has no setting '" + key + "'");
                                }
                                bundle.assets.Add(mesh);
                                break;
                            case "prefab":
                                var root = new GameObject(name);
                                Prefabs.Keep(root);
                                prefab = root;
                                bundle.assets.Add(root);
                                stack.Add((0, root.transform));
                                break;
                            default:
                                Error("unknown entry '" + kind + "'");
                                break;
                        }
                        continue;
                    }

                    while (stack.Count > 0 && stack[stack.Count - 1].indent >= indent) stack.RemoveAt(stack.Count - 1);
                    if (stack.Count == 0) { Error("an indented line outside a prefab"); continue; }
                    Transform parent = stack[stack.Count - 1].transform;
                    if (words.Count < 2) { Error("'" + kind + "' needs a name"); continue; }

                    if (kind == "object")
                    {
                        var child = new GameObject(words[1]);
                        child.transform.SetParent(parent, false);
                        foreach (var (key, value) in Pairs(words, 2)) SetOnObject(child, key, value);
                        stack.Add((indent, child.transform));
                    }
                    else if (kind == "component")
                    {
                        Type type = FindType(words[1]);
                        if (type == null || !typeof(Component).IsAssignableFrom(type)) { Error("no component type " + words[1]); continue; }
                        Component component = parent.gameObject.AddComponent(type);
                        if (component == null) { Error("can't add " + words[1]); continue; }
                        foreach (var (key, value) in Pairs(words, 2)) settings.Add((component, key, value, line));
                        lastComponent = component;
                        lastComponentIndent = indent;
                    }
                    else Error("unknown line '" + kind + "' in prefab " + prefab.name);
                }
                FinishPrefab();
            }

            private void FinishPrefab()
            {
                foreach (var (component, key, value, at) in settings)
                {
                    line = at;
                    if (!RunHook(component, key, value)) SetMember(component, key, value);
                }
                settings.Clear();
                prefab = null;
            }

            private bool RunHook(Component component, string key, string value)
            {
                for (Type t = component.GetType(); t != null && t != typeof(object); t = t.BaseType)
                    if (componentHooks.TryGetValue(t, out ComponentHook hook) && hook(component, key, value, this)) return true;
                return false;
            }

            private void SetOnObject(GameObject go, string key, string value)
            {
                if (key == "active") go.SetActive(ParseBool(value));
                else if (typeof(GameObject).GetProperty(key) != null) SetMember(go, key, value);
                else SetMember(go.transform, key, value);
            }

            /// <summary>Sets the public field or settable property of that name from the text value.</summary>
            internal void SetMember(object target, string key, string value)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
                Type type = target.GetType();
                FieldInfo field = type.GetField(key, flags);
                PropertyInfo property = field == null ? type.GetProperty(key, flags) : null;
                Type memberType = field?.FieldType ?? (property != null && property.CanWrite ? property.PropertyType : null);
                if (memberType == null) { Error(type.FullName + " has no settable '" + key + "'"); return; }
                if (!TryParse(value, memberType, out object parsed)) { Error("can't read '" + value + "' as " + memberType.Name + " for " + key); return; }
                if (field != null) field.SetValue(target, parsed);
                else property.SetValue(target, parsed);
            }

            /// <summary>The text value as a value of the type (see the format above).</summary>
            internal bool TryParse(string text, Type type, out object value)
            {
                CultureInfo c = CultureInfo.InvariantCulture;
                value = null;
                if (type == typeof(string)) { value = text; return true; }
                if (type == typeof(int)) { bool ok = int.TryParse(text, NumberStyles.Integer, c, out int i); value = i; return ok; }
                if (type == typeof(float)) { bool ok = float.TryParse(text, NumberStyles.Float, c, out float f); value = f; return ok; }
                if (type == typeof(bool)) { bool ok = bool.TryParse(text, out bool b); value = b; return ok; }
                if (type.IsEnum)
                {
                    bool ok = Enum.TryParse(type, text, true, out object e);
                    value = e;
                    return ok;
                }
                if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color))
                {
                    string[] parts = text.Split(',');
                    var n = new float[4];
                    n[3] = 1f;
                    if (parts.Length < 2 || parts.Length > 4) return false;
                    for (int i = 0; i < parts.Length; i++)
                        if (!float.TryParse(parts[i], NumberStyles.Float, c, out n[i])) return false;
                    if (type == typeof(Vector2)) value = new Vector2(n[0], n[1]);
                    else if (type == typeof(Vector3)) value = new Vector3(n[0], n[1], n[2]);
                    else value = new Color(n[0], n[1], n[2], n[3]);
                    return true;
                }
                if (type.IsArray)
                {
                    string[] parts = text.Length == 0 ? new string[0] : text.Split(',');
                    Array array = Array.CreateInstance(type.GetElementType(), parts.Length);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (!TryParse(parts[i].Trim(), type.GetElementType(), out object item)) return false;
                        array.SetValue(item, i);
                    }
                    value = array;
                    return true;
                }
                if (typeof(Transform).IsAssignableFrom(type) || type == typeof(GameObject))
                {
                    Transform found = prefab ? FindInPrefab(prefab.transform, text) : null;
                    if (found == null) return false;
                    value = type == typeof(GameObject) ? found.gameObject : (object)found;
                    return type.IsInstanceOfType(value);
                }
                if (typeof(Object).IsAssignableFrom(type))
                {
                    value = bundle.FindAsset(text, type);
                    return value != null;
                }
                return false;
            }

            /// <summary>The object of that name in the prefab (depth first, the root included).</summary>
            internal static Transform FindInPrefab(Transform t, string name)
            {
                if (t.name == name) return t;
                for (int i = 0; i < t.childCount; i++)
                {
                    Transform found = FindInPrefab(t.GetChild(i), name);
                    if (found != null) return found;
                }
                return null;
            }

            private static bool ParseBool(string text) => !string.Equals(text, "false", StringComparison.OrdinalIgnoreCase) && text != "0";

            private static Type FindType(string name)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = assembly.GetType(name, false);
                    if (t != null) return t;
                }
                return null;
            }

            // Words split at spaces; a double-quoted part keeps its spaces (the quotes are dropped).
            private static List<string> Split(string text)
            {
                var words = new List<string>();
                var word = new System.Text.StringBuilder();
                bool quoted = false, any = false;
                foreach (char ch in text)
                {
                    if (ch == '"') { quoted = !quoted; any = true; continue; }
                    if (char.IsWhiteSpace(ch) && !quoted)
                    {
                        if (any) words.Add(word.ToString());
                        word.Clear();
                        any = false;
                        continue;
                    }
                    word.Append(ch);
                    any = true;
                }
                if (any) words.Add(word.ToString());
                return words;
            }

            private IEnumerable<(string key, string value)> Pairs(List<string> words, int from)
            {
                for (int i = from; i < words.Count; i++)
                {
                    int eq = words[i].IndexOf('=');
                    if (eq <= 0) { Error("expected key=value, got '" + words[i] + "'"); continue; }
                    yield return (words[i].Substring(0, eq), words[i].Substring(eq + 1));
                }
            }
        }
    }
}
