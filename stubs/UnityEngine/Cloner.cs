// Stand-in for the host: UnityEngine's Instantiate, the copying of objects and hierarchies (the engine can't be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Instantiate copies a game object's whole hierarchy: new game objects, each component copied field by field
    // (every instance field, private and inherited ones too), and every reference to a game object or component
    // inside the copied hierarchy pointed at its copy, also inside arrays, List<T>, structs and the project's
    // [Serializable] classes (which are copied, as Unity copies them). Arrays and lists are new instances.
    internal static class Cloner
    {
        private static readonly HashSet<Type> engineTypes = new HashSet<Type>
        {
            typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform),
        };

        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (parent == null) parent = null;

            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.m_Name = original.name + "(Clone)";
                RemapFields(copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance),
                            new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copies = new List<Component>();
            GameObject root = CopyObject(source, null, map, copies);
            root.m_Name = source.name + "(Clone)";

            var visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (Component c in copies) RemapFields(c, map, visited);

            Transform t = root.m_Transform, src = source.m_Transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
                else if (worldSpace) { t.position = src.position; t.rotation = src.rotation; }
            }
            else if (position.HasValue) { t.m_LocalPosition = position.Value; t.m_LocalRotation = rotation.Value; }
            else { t.m_LocalPosition = src.position; t.m_LocalRotation = src.rotation; }

            if (root.activeInHierarchy) FrameLoop.HierarchyActiveChanged(root, true);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CopyObject(GameObject src, Transform parentCopy, Dictionary<Object, Object> map, List<Component> copies)
        {
            var go = new GameObject(src.m_Name, false);
            go.layer = src.layer;
            go.tag = src.tag;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                // Every instance field is copied, private and unserialized ones too, whereas Unity
                // copies only serialized fields and leaves the rest at the values its constructor
                // and field initializers give.
                var copy = (Component)c.ShallowCopy();
                copy.m_GameObject = go;
                if (copy is Behaviour b)
                {
                    b.m_Awoken = false;
                    b.m_EnabledState = false;
                    b.m_Started = false;
                    b.m_Seq = 0;
                }
                if (copy is MonoBehaviour mb) mb.m_Coroutines = null;
                if (copy is Transform tc)
                {
                    tc.m_Parent = parentCopy;
                    tc.m_Children = new List<Transform>();
                    go.m_Transform = tc;
                }
                go.m_Components.Add(copy);
                map[c] = copy;
                copies.Add(copy);
            }
            parentCopy?.m_Children.Add(go.m_Transform);
            foreach (Transform child in src.m_Transform.m_Children)
                if (!child.m_Destroyed) CopyObject(child.m_GameObject, go.m_Transform, map, copies);
            return go;
        }

        // ---- remapping ----

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> walkCache = new Dictionary<Type, bool>();

        // The fields that may hold references, declared below the engine's own types.
        private static FieldInfo[] FieldsOf(Type t)
        {
            if (fieldCache.TryGetValue(t, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type k = t; k != null && k != typeof(object) && !engineTypes.Contains(k); k = k.BaseType)
                foreach (FieldInfo f in k.GetFields(InstanceFields))
                    if (NeedsWalk(f.FieldType)) list.Add(f);
            fields = list.ToArray();
            fieldCache[t] = fields;
            return fields;
        }

        // Whether a value of the type can hold a reference to an object.
        private static bool NeedsWalk(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t.IsPointer || t == typeof(string) || t == typeof(decimal)) return false;
            if (!t.IsValueType) return true;
            if (walkCache.TryGetValue(t, out bool walk)) return walk;
            walkCache[t] = false; // guards recursion
            walk = false;
            foreach (FieldInfo f in t.GetFields(InstanceFields))
                if (NeedsWalk(f.FieldType)) { walk = true; break; }
            walkCache[t] = walk;
            return walk;
        }

        private static void RemapFields(object target, Dictionary<Object, Object> map, Dictionary<object, object> visited)
        {
            foreach (FieldInfo f in FieldsOf(target.GetType()))
            {
                object value = f.GetValue(target);
                object mapped = Remap(value, map, visited);
                if (!ReferenceEquals(value, mapped) || (value != null && f.FieldType.IsValueType)) f.SetValue(target, mapped);
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map, Dictionary<object, object> visited)
        {
            if (ReferenceEquals(value, null)) return null;
            if (value is Object uo) return map.TryGetValue(uo, out Object m) ? m : value;
            Type t = value.GetType();
            if (!NeedsWalk(t)) return value;
            if (t.IsValueType)
            {
                // value is a fresh box: change it in place.
                foreach (FieldInfo f in FieldsOf(t))
                    f.SetValue(value, Remap(f.GetValue(value), map, visited));
                return value;
            }
            // A class instance met twice maps to the one copy made first, so two fields sharing it
            // still share it in the clone; Unity serializes such classes by value, giving each
            // field its own copy.
            if (visited.TryGetValue(value, out object done)) return done;

            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                visited[value] = copy;
                Type element = t.GetElementType();
                if (array.Rank == 1 && NeedsWalk(element))
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, visited), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var source = (IList)value;
                var list = (IList)Activator.CreateInstance(t, source.Count);
                visited[value] = list;
                bool walk = NeedsWalk(t.GetGenericArguments()[0]);
                foreach (object item in source) list.Add(walk ? Remap(item, map, visited) : item);
                return list;
            }
            if (IsCopiedClass(t))
            {
                object copy = memberwiseClone.Invoke(value, null);
                visited[value] = copy;
                RemapFields(copy, map, visited);
                return copy;
            }
            // Any other reference, such as a Dictionary or a class without [Serializable], is
            // shared with the original, and multidimensional arrays above are cloned but not
            // remapped; Unity does not serialize these, so its clone holds the constructor's value
            // instead.
            return value;
        }

        // The project's and the game's [Serializable] classes are copied, as Unity serializes them by value.
        private static bool IsCopiedClass(Type t)
            => t.IsDefined(typeof(SerializableAttribute), false)
               && !typeof(Delegate).IsAssignableFrom(t)
               && t.Assembly != typeof(object).Assembly
               && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
    }
}
