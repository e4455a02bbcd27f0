// Stand-in for the host: UnityEngine's Object (the engine can't be had here).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Object keeps Unity's null rules through m_Destroyed. Destroy hands the object to FrameLoop
    /// to be destroyed later, while DestroyImmediate destroys it now. Instantiate goes through
    /// Cloner, and ShallowCopy gives each copy a fresh instance id with its destroy flags cleared.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    // Unity's object rules: a destroyed object compares equal to null and is false as a bool.
    public class Object
    {
        private static int s_nextId;

        internal string m_Name = "";
        internal int m_InstanceID = ++s_nextId;
        internal bool m_Destroyed;
        internal bool m_Dying;         // being destroyed (its OnDisable/OnDestroy are running)

        public string name
        {
            get => GetNameInternal();
            set => SetNameInternal(value);
        }

        internal virtual string GetNameInternal() => m_Name;
        internal virtual void SetNameInternal(string value) { m_Name = value ?? ""; }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull && yNull) return true;
            if (xNull || yNull) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_Destroyed;
        }

        public override int GetHashCode() => m_InstanceID;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // ---- destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            FrameLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub and everything is destroyed at once,
        /// whereas Unity refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            FrameLoop.DestroyNow(obj);
        }

        // The object, if a game object or a component, survives FrameLoop.UnloadScene (its root does).
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- find ----

        // The first component of the type on an active game object (or an active game object when T is GameObject).
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in FrameLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) return g;
                foreach (Component c in go.m_Components)
                    if (c is T found && !c.m_Destroyed) return found;
            }
            return null;
        }

        // ---- instantiate ----

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Instantiate(original, parent, true, position, rotation);

        // The engine's own lists go by reference: two destroyed objects are Equal by Unity's rule.
        internal static int IndexOfRef<T>(System.Collections.Generic.List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i], item)) return i;
            return -1;
        }

        internal static void RemoveRef<T>(System.Collections.Generic.List<T> list, T item) where T : class
        {
            int i = IndexOfRef(list, item);
            if (i >= 0) list.RemoveAt(i);
        }

        // MemberwiseClone reachable for the cloner (protected on System.Object).
        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = ++s_nextId;
            copy.m_Destroyed = false;
            copy.m_Dying = false;
            return copy;
        }
    }
}
