// Stand-in for the host: UnityEngine's Component and Behaviour (the engine can't be had here).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        internal override string GetNameInternal() => m_GameObject != null ? m_GameObject.m_Name : m_Name;
        internal override void SetNameInternal(string value)
        {
            if (m_GameObject != null) m_GameObject.m_Name = value ?? "";
            else m_Name = value ?? "";
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
    }

    // A component the frame loop drives: its message methods (Awake, OnEnable, Start, FixedUpdate, Update,
    // LateUpdate, OnGUI, OnDisable, OnDestroy) are called as Unity calls them.
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_Awoken;        // Awake has been called
        internal bool m_EnabledState;  // OnEnable called, OnDisable not yet
        internal bool m_Started;       // Start has been called
        internal long m_Seq;           // order among behaviours of the same execution order
        internal FrameLoop.Messages m_Messages;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) return;
                if (value) FrameLoop.ComponentBecameActive(this);
                else FrameLoop.DisableBehaviour(this, false);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
