// Stand-in for the host: UnityEngine's player loop, run by the host one frame at a time (the engine can't be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The host drives the engine: Step() plays one frame of 1/60 s, Run(seconds) plays frames for that long,
    // Reset() destroys every game object and sets the clocks back (a fresh start), UnloadScene() destroys the
    // game objects not kept by DontDestroyOnLoad (a scene change).
    //
    // A frame: the clocks advance; the keys the host pressed go down; Start for behaviours not yet started;
    // FixedUpdate (once per fixedDeltaTime of scaled time: once a frame at timeScale 1) and the coroutines waiting
    // for it; Update; the coroutines; LateUpdate; the cameras' onPreCull; OnGUI; the coroutines waiting for the end of the frame; then the
    // destroys that are due. Calls within a phase go by [DefaultExecutionOrder] (lower first), then by the order in
    // which the behaviours were first enabled. An exception thrown by a message is printed and the loop goes on.
    public static class FrameLoop
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static bool behavioursDirty;
        private static long seq;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> pending = new List<PendingDestroy>();

        private struct PendingDestroy
        {
            public Object obj;
            public double due;
        }

        // ---- host API ----

        public static void Step()
        {
            float dt = Time.FrameStep;
            Time.s_frameCount++;
            Time.s_unscaledDeltaTime = dt;
            Time.s_unscaledTime += dt;
            Time.s_realtime += dt;
            Time.s_deltaTime = dt * Time.s_timeScale;
            Time.s_time += Time.s_deltaTime;
            Input.BeginFrame();

            int fixedSteps = 0;
            while (Time.s_fixedTime + Time.s_fixedDeltaTime <= Time.s_time + 1e-6)
            {
                // No more than 10 fixed steps run in one frame; after that, fixed time jumps to
                // the frame's time and the missed steps are dropped. Unity instead limits this
                // catch-up through Time.maximumDeltaTime.
                if (fixedSteps == 10) { Time.s_fixedTime = Time.s_time; break; }
                Time.s_fixedTime += Time.s_fixedDeltaTime;
                Time.s_inFixedStep = true;
                try
                {
                    RunPhase(m => m.FixedUpdate);
                    RunCoroutines(Coroutine.Wait.FixedUpdate);
                }
                finally { Time.s_inFixedStep = false; }
                fixedSteps++;
            }

            RunPhase(m => m.Update);
            RunCoroutines(Coroutine.Wait.NextFrame);
            RunPhase(m => m.LateUpdate);
            Camera.RunPreCull();
            // OnGUI is called once a frame here, for the repaint only. Unity calls it at least
            // twice a frame, once for the layout event and once for the repaint, and again for
            // each input event.
            RunPhase(m => m.OnGUI);
            RunCoroutines(Coroutine.Wait.EndOfFrame);
            ProcessDestroys();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / Time.FrameStep - 1e-4);
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Reset()
        {
            DestroyRoots(keepDontDestroyOnLoad: false);
            foreach (GameObject go in objects.ToArray()) MarkDestroyed(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pending.Clear();
            behavioursDirty = false;
            Time.ResetClocks();
            Input.ResetKeys();
            Random.InitState(Random.DefaultSeed);
        }

        public static void UnloadScene()
        {
            DestroyRoots(keepDontDestroyOnLoad: true);
        }

        private static void DestroyRoots(bool keepDontDestroyOnLoad)
        {
            for (int pass = 0; pass < 4; pass++)
            {
                bool any = false;
                foreach (GameObject go in objects.ToArray())
                {
                    if (go.m_Destroyed || go.m_Transform.m_Parent != null) continue;
                    if (keepDontDestroyOnLoad && go.m_DontDestroyOnLoad) continue;
                    DestroyNow(go);
                    any = true;
                }
                if (!any) break;
            }
        }

        // ---- registry ----

        internal static void Register(GameObject go) => objects.Add(go);

        internal static GameObject[] AllGameObjects() => objects.ToArray();

        // ---- messages ----

        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
            public int Order;
        }

        private static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();

        private static Messages MessagesOf(Behaviour b)
        {
            if (b.m_Messages != null) return b.m_Messages;
            Type t = b.GetType();
            if (!messageCache.TryGetValue(t, out Messages m))
            {
                m = new Messages
                {
                    Awake = FindMessage(t, "Awake"),
                    OnEnable = FindMessage(t, "OnEnable"),
                    Start = FindMessage(t, "Start"),
                    FixedUpdate = FindMessage(t, "FixedUpdate"),
                    Update = FindMessage(t, "Update"),
                    LateUpdate = FindMessage(t, "LateUpdate"),
                    OnGUI = FindMessage(t, "OnGUI"),
                    OnDisable = FindMessage(t, "OnDisable"),
                    OnDestroy = FindMessage(t, "OnDestroy"),
                    Order = t.GetCustomAttribute<DefaultExecutionOrderAttribute>(true)?.order ?? 0,
                };
                messageCache[t] = m;
            }
            b.m_Messages = m;
            return m;
        }

        // Declared on the class or a base class below the engine's own, with any access.
        private static MethodInfo FindMessage(Type t, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component)
                             && k != typeof(Object) && k != typeof(object); k = k.BaseType)
            {
                MethodInfo m = k.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
            }
            return null;
        }

        private static object Call(Behaviour b, MethodInfo m)
        {
            if (m == null) return null;
            try
            {
                return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // ---- lifecycle ----

        // The component's object is (now) active in the hierarchy: Awake once, then OnEnable if it is enabled.
        internal static void ComponentBecameActive(Component c)
        {
            if (!(c is Behaviour b) || b.m_Destroyed || b.m_Dying) return;
            Messages m = MessagesOf(b);
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Call(b, m.Awake);
                if (b.m_Destroyed || b.m_Dying || !b.m_GameObject.activeInHierarchy) return;
            }
            if (b.m_Enabled && !b.m_EnabledState)
            {
                b.m_EnabledState = true;
                if (b.m_Seq == 0) b.m_Seq = ++seq;
                behaviours.Add(b);
                behavioursDirty = true;
                Call(b, m.OnEnable);
            }
        }

        internal static void DisableBehaviour(Behaviour b, bool stopCoroutines)
        {
            if (b.m_EnabledState)
            {
                b.m_EnabledState = false;
                Object.RemoveRef(behaviours, b);
                Call(b, MessagesOf(b).OnDisable);
            }
            if (stopCoroutines && b is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        // go's activeInHierarchy has become `active`: its components and its self-active children follow.
        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (go.m_Destroyed || go.activeInHierarchy != active) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (go.activeInHierarchy != active) return;
                if (active) ComponentBecameActive(c);
                else if (c is Behaviour b) DisableBehaviour(b, true);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) HierarchyActiveChanged(child.m_GameObject, active);
        }

        private static Behaviour[] Snapshot()
        {
            if (behavioursDirty)
            {
                behaviours.Sort((a, b) =>
                {
                    int c = MessagesOf(a).Order.CompareTo(MessagesOf(b).Order);
                    return c != 0 ? c : a.m_Seq.CompareTo(b.m_Seq);
                });
                behavioursDirty = false;
            }
            return behaviours.ToArray();
        }

        private static bool Live(Behaviour b) => b.m_EnabledState && !b.m_Destroyed && !b.m_Dying;

        private static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (Behaviour b in Snapshot())
                {
                    if (b.m_Started || !Live(b)) continue;
                    b.m_Started = true;
                    any = true;
                    object r = Call(b, MessagesOf(b).Start);
                    if (r is IEnumerator routine && b is MonoBehaviour mb && Live(b)) mb.StartCoroutine(routine);
                }
                if (!any) break;
            }
        }

        private static void RunPhase(Func<Messages, MethodInfo> pick)
        {
            RunStarts();
            foreach (Behaviour b in Snapshot())
            {
                if (!b.m_Started || !Live(b)) continue;
                MethodInfo m = pick(MessagesOf(b));
                if (m != null) Call(b, m);
            }
        }

        // ---- coroutines ----

        internal static void AddCoroutine(Coroutine co) => coroutines.Add(co);

        private static void RunCoroutines(Coroutine.Wait phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.m_Done) continue;
                MonoBehaviour owner = co.m_Owner;
                if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy) { co.Stop(); continue; }
                if (co.Ready(phase)) co.Advance();
            }
            coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pending.Add(new PendingDestroy { obj = obj, due = t > 0f ? Time.s_time + t : double.NegativeInfinity });
        }

        private static void ProcessDestroys()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var due = new List<Object>();
                pending.RemoveAll(p =>
                {
                    if (p.obj.m_Destroyed) return true;
                    if (p.due <= Time.s_time + 1e-6) { due.Add(p.obj); return true; }
                    return false;
                });
                if (due.Count == 0) break;
                foreach (Object o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || obj.m_Dying) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                // Destroying a Transform is ignored here without a message. Unity logs an error
                // and leaves the Transform in place.
                case Transform _: break;
                case Component c: DestroyComponent(c); break;
                default: obj.m_Destroyed = true; break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            c.m_Dying = true;
            if (c is Behaviour b)
            {
                DisableBehaviour(b, true);
                if (b.m_Awoken) Call(b, MessagesOf(b).OnDestroy);
            }
            c.m_Destroyed = true;
            if (c.m_GameObject != null) Object.RemoveRef(c.m_GameObject.m_Components, c);
        }

        private static void DestroyGameObject(GameObject root)
        {
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject go in all) go.m_Dying = true;

            // OnDisable for what is running, then OnDestroy for what had awoken.
            foreach (GameObject go in all)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is Behaviour b) DisableBehaviour(b, true);
            foreach (GameObject go in all)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) { b.m_Dying = true; Call(b, MessagesOf(b).OnDestroy); }

            Transform t = root.m_Transform;
            if (t.m_Parent != null) Object.RemoveRef(t.m_Parent.m_Children, t);
            t.m_Parent = null;
            foreach (GameObject go in all) MarkDestroyed(go);
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) Collect(child.m_GameObject, all);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                if (c is Behaviour b && b.m_EnabledState) { b.m_EnabledState = false; Object.RemoveRef(behaviours, b); }
                if (c is MonoBehaviour mb && mb.m_Coroutines != null)
                    foreach (Coroutine co in mb.m_Coroutines.ToArray()) co.Stop();
            }
            Object.RemoveRef(objects, go);
        }
    }
}
