// Stand-in for the host: UnityEngine's Animator (the engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2,
    }

    // Plays its controller (RuntimeAnimatorController): parameter values, a weight per layer, and per layer a
    // current state whose normalized time advances by the clip's length (times animator speed and the state's
    // speed parameter) each frame after the scripts' Update, as Unity's Animator does. Play switches state at
    // once; a crossfade makes the target the "next" state for the fade's duration (IsInTransition,
    // GetNextAnimatorStateInfo, GetAnimatorTransitionInfo) and then the current one. A non-looping state with an
    // exit state fades into it as its clip ends. No bones are posed.
    //
    // Host side (the bundle loader): AddLayer, AddState and AddParameter fill the controller, made on first use.
    [DefaultExecutionOrder(32000)]
    public partial class Animator : Behaviour
    {
        private struct LayerRun
        {
            public float weight;
            public int current;          // state index, -1 for a layer without states
            public float currentTime;    // normalized
            public int next;             // -1 when not in a crossfade
            public float nextTime;
            public float fade;           // the crossfade's length in seconds
            public float faded;          // seconds of it done
        }

        private RuntimeAnimatorController m_Controller;
        private bool m_Bound;
        private int m_BoundVersion;
        private LayerRun[] m_Run;
        private float[] m_Values;        // per parameter: a float, an int, or a bool as 0 / 1

        public float speed { get; set; } = 1f;
        /// <summary>
        /// Only stored in this stub, which never reads it and animates even when no renderer is
        /// visible, unlike Unity, where CullUpdateTransforms and CullCompletely cut or stop
        /// animating off-screen models.
        /// </summary>
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public Avatar avatar { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; m_Bound = false; }
        }

        public bool isInitialized => m_Controller != null && isActiveAndEnabled;

        public int layerCount => m_Controller != null ? m_Controller.m_Layers.Count : 0;

        public AnimatorControllerParameter[] parameters
            => m_Controller != null ? m_Controller.m_Parameters.ToArray() : new AnimatorControllerParameter[0];

        // ---- hashes ----

        private static readonly uint[] crcTable = MakeCrcTable();

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        // Unity's name hash: the CRC-32 of the name's UTF-8 bytes.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)~crc;
        }

        // ---- the controller's content (host side) ----

        private RuntimeAnimatorController Controller()
            => m_Controller ??= new RuntimeAnimatorController(name + "Controller");

        internal int AddLayer(string name, float weight)
        {
            RuntimeAnimatorController c = Controller();
            c.m_Layers.Add(new RuntimeAnimatorController.LayerDef { name = name, defaultWeight = weight });
            c.m_Version++;
            return c.m_Layers.Count - 1;
        }

        // speedParameter: the float parameter that scales the state's speed (e.g. "Kick.playbackRate");
        // exitState: where a non-looping state goes when its clip ends (e.g. "Empty"). The first state of a
        // layer is the one it starts in.
        internal void AddState(int layer, string name, float length, bool loop, string speedParameter = null, string exitState = null)
        {
            RuntimeAnimatorController c = Controller();
            if (layer < 0 || layer >= c.m_Layers.Count)
            {
                Debug.LogError("Invalid Layer Index '" + layer + "'");
                return;
            }
            RuntimeAnimatorController.LayerDef l = c.m_Layers[layer];
            l.states.Add(new RuntimeAnimatorController.StateDef
            {
                name = name,
                shortNameHash = StringToHash(name),
                fullPathHash = StringToHash(l.name + "." + name),
                length = length,
                loop = loop,
                speedParameterHash = string.IsNullOrEmpty(speedParameter) ? 0 : StringToHash(speedParameter),
                exitState = exitState,
            });
            bool known = false;
            foreach (AnimationClip clip in c.m_Clips) known |= clip.name == name;
            if (!known && length > 0f) c.m_Clips.Add(new AnimationClip { name = name, length = length });
            c.m_Version++;
        }

        internal void AddParameter(string name, AnimatorControllerParameterType type, float defaultValue = 0f)
        {
            RuntimeAnimatorController c = Controller();
            if (c.FindParameter(StringToHash(name)) >= 0) return;
            c.m_Parameters.Add(new AnimatorControllerParameter { name = name, type = type, m_DefaultValue = defaultValue });
            c.m_Version++;
        }

        // ---- binding: the per-animator values start from the controller's ----

        private bool Bind()
        {
            if (m_Controller == null) return false;
            if (m_Bound && m_BoundVersion == m_Controller.m_Version) return true;
            List<RuntimeAnimatorController.LayerDef> layers = m_Controller.m_Layers;
            m_Run = new LayerRun[layers.Count];
            for (int i = 0; i < layers.Count; i++)
                m_Run[i] = new LayerRun { weight = layers[i].defaultWeight, current = layers[i].states.Count > 0 ? 0 : -1, next = -1 };
            List<AnimatorControllerParameter> ps = m_Controller.m_Parameters;
            m_Values = new float[ps.Count];
            for (int i = 0; i < ps.Count; i++) m_Values[i] = ps[i].m_DefaultValue;
            m_Bound = true;
            m_BoundVersion = m_Controller.m_Version;
            return true;
        }

        // Unity resets a disabled animator to its controller's start.
        private void OnDisable() => m_Bound = false;

        private bool CheckLayer(int layer)
        {
            if (!Bind()) return false;
            if (layer >= 0 && layer < m_Run.Length) return true;
            Debug.LogError("Invalid Layer Index '" + layer + "'");
            return false;
        }

        // ---- parameters ----

        private int Parameter(int hash, AnimatorControllerParameterType type, string label)
        {
            if (!Bind())
            {
                Debug.LogWarning("Animator is not playing an AnimatorController");
                return -1;
            }
            int i = m_Controller.FindParameter(hash);
            if (i < 0)
            {
                Debug.LogWarning("Parameter '" + (label ?? hash.ToString()) + "' does not exist.");
                return -1;
            }
            AnimatorControllerParameterType actual = m_Controller.m_Parameters[i].type;
            bool boolish = (actual == AnimatorControllerParameterType.Bool || actual == AnimatorControllerParameterType.Trigger)
                           && (type == AnimatorControllerParameterType.Bool || type == AnimatorControllerParameterType.Trigger);
            if (actual != type && !boolish)
            {
                Debug.LogWarning("Parameter type '" + type + "' does not match.");
                return -1;
            }
            return i;
        }

        private void SetValue(int hash, string label, AnimatorControllerParameterType type, float value)
        {
            int i = Parameter(hash, type, label);
            if (i >= 0) m_Values[i] = value;
        }

        private float GetValue(int hash, string label, AnimatorControllerParameterType type)
        {
            int i = Parameter(hash, type, label);
            return i >= 0 ? m_Values[i] : 0f;
        }

        public void SetFloat(string name, float value) => SetValue(StringToHash(name), name, AnimatorControllerParameterType.Float, value);
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloatDamped(StringToHash(name), name, value, dampTime, deltaTime);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloatDamped(id, null, value, dampTime, deltaTime);
        public float GetFloat(string name) => GetValue(StringToHash(name), name, AnimatorControllerParameterType.Float);
        public float GetFloat(int id) => GetValue(id, null, AnimatorControllerParameterType.Float);

        // Moves the value toward the target, covering deltaTime / (dampTime + deltaTime) of the gap each call.
        private void SetFloatDamped(int hash, string label, float value, float dampTime, float deltaTime)
        {
            int i = Parameter(hash, AnimatorControllerParameterType.Float, label);
            if (i < 0) return;
            if (dampTime > 0f && deltaTime >= 0f)
                value = m_Values[i] + (value - m_Values[i]) * (deltaTime / (dampTime + deltaTime));
            m_Values[i] = value;
        }

        public void SetBool(string name, bool value) => SetValue(StringToHash(name), name, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        public bool GetBool(string name) => GetValue(StringToHash(name), name, AnimatorControllerParameterType.Bool) != 0f;
        public bool GetBool(int id) => GetValue(id, null, AnimatorControllerParameterType.Bool) != 0f;

        // ---- layers ----

        public int GetLayerIndex(string layerName)
        {
            if (m_Controller == null) return -1;
            List<RuntimeAnimatorController.LayerDef> layers = m_Controller.m_Layers;
            for (int i = 0; i < layers.Count; i++)
                if (layers[i].name == layerName) return i;
            return -1;
        }

        public string GetLayerName(int layerIndex)
            => CheckLayer(layerIndex) ? m_Controller.m_Layers[layerIndex].name : null;

        public float GetLayerWeight(int layerIndex)
            => CheckLayer(layerIndex) ? m_Run[layerIndex].weight : 0f;

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (CheckLayer(layerIndex)) m_Run[layerIndex].weight = weight;
        }

        // ---- states ----

        private RuntimeAnimatorController.StateDef State(int layer, int index) => m_Controller.m_Layers[layer].states[index];

        private static float ClipLength(RuntimeAnimatorController.StateDef s) => s.length > 0f ? s.length : 1f;

        // The state's speed parameter's value (1 without one).
        private float StateSpeed(RuntimeAnimatorController.StateDef s)
        {
            if (s.speedParameterHash == 0) return 1f;
            int i = m_Controller.FindParameter(s.speedParameterHash);
            return i >= 0 ? m_Values[i] : 1f;
        }

        private AnimatorStateInfo Info(int layer, int index, float time)
        {
            RuntimeAnimatorController.StateDef s = State(layer, index);
            float rate = Mathf.Abs(StateSpeed(s));
            return new AnimatorStateInfo
            {
                m_ShortNameHash = s.shortNameHash,
                m_FullPathHash = s.fullPathHash,
                m_NormalizedTime = time,
                m_Length = rate > 0f ? ClipLength(s) / rate : ClipLength(s),
                m_Loop = s.loop,
            };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!CheckLayer(layerIndex) || m_Run[layerIndex].current < 0) return default;
            return Info(layerIndex, m_Run[layerIndex].current, m_Run[layerIndex].currentTime);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            if (!CheckLayer(layerIndex) || m_Run[layerIndex].next < 0) return default;
            return Info(layerIndex, m_Run[layerIndex].next, m_Run[layerIndex].nextTime);
        }

        public bool IsInTransition(int layerIndex) => CheckLayer(layerIndex) && m_Run[layerIndex].next >= 0;

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            if (!CheckLayer(layerIndex) || m_Run[layerIndex].next < 0) return default;
            LayerRun r = m_Run[layerIndex];
            // Only the fade's progress is filled in. For example, 0.05 s done of a 0.2 s fade
            // gives 0.25. The hashes, duration and other fields stay at their defaults in this
            // stub, unlike Unity, whose transition info carries them.
            return new AnimatorTransitionInfo { m_NormalizedTime = r.fade > 0f ? Mathf.Clamp01(r.faded / r.fade) : 1f };
        }

        // The clips playing on the layer: the current state's, and the next one's during a crossfade.
        public int GetCurrentAnimatorClipInfoCount(int layerIndex)
        {
            if (!CheckLayer(layerIndex)) return 0;
            LayerRun r = m_Run[layerIndex];
            int count = 0;
            if (r.current >= 0 && State(layerIndex, r.current).length > 0f) count++;
            // Unlike Unity, which counts only the current state's clips here and reports a
            // crossfade target's clips through GetNextAnimatorClipInfoCount, this stub also counts
            // the next state's clip. A state of length 0 counts nothing, so a fade from a 1 s clip
            // into an empty state gives 1.
            if (r.next >= 0 && State(layerIndex, r.next).length > 0f) count++;
            return count;
        }

        public bool HasState(int layerIndex, int stateID)
            => CheckLayer(layerIndex) && m_Controller.FindState(layerIndex, stateID) >= 0;

        // The layer and state for a name's or full path's hash; layer -1: the first layer that has it.
        private bool Find(int hash, int layer, string caller, out int foundLayer, out int state)
        {
            foundLayer = -1;
            state = -1;
            if (!Bind())
            {
                Debug.LogWarning("Animator is not playing an AnimatorController");
                return false;
            }
            if (layer == -1)
            {
                for (int l = 0; l < m_Run.Length && state < 0; l++)
                {
                    state = m_Controller.FindState(l, hash);
                    foundLayer = l;
                }
            }
            else if (CheckLayer(layer))
            {
                state = m_Controller.FindState(layer, hash);
                foundLayer = layer;
            }
            else return false;
            if (state >= 0) return true;
            Debug.LogWarning(caller + ": State could not be found");
            return false;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Play(StringToHash(stateName), layer, normalizedTime);

        // Switches at once. Without a time, a state already playing goes on and another starts from 0.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (!Find(stateNameHash, layer, "Animator.GotoState", out int l, out int s)) return;
            ref LayerRun r = ref m_Run[l];
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (r.current == s && r.next < 0) return;
                normalizedTime = 0f;
            }
            r.current = s;
            r.currentTime = normalizedTime;
            r.next = -1;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
            => CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer, fixedTimeOffset);

        // The fade and the offset into the target state are in seconds.
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            if (!Find(stateHashName, layer, "Animator.CrossFadeInFixedTime", out int l, out int s)) return;
            StartFade(l, s, fixedTransitionDuration, fixedTimeOffset / ClipLength(State(l, s)));
        }

        // The fade is a fraction of the current state's length, the offset a normalized time in the target.
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            if (!Find(stateHashName, layer, "Animator.CrossFade", out int l, out int s)) return;
            LayerRun r = m_Run[l];
            int from = r.next >= 0 ? r.next : r.current;
            float seconds = from >= 0 ? normalizedTransitionDuration * Info(l, from, 0f).length : 0f;
            if (float.IsNegativeInfinity(normalizedTimeOffset)) normalizedTimeOffset = 0f;
            StartFade(l, s, seconds, normalizedTimeOffset);
        }

        // A fade interrupting another starts from the state the other was fading into.
        private void StartFade(int layer, int state, float seconds, float startTime)
        {
            ref LayerRun r = ref m_Run[layer];
            if (r.next >= 0)
            {
                r.current = r.next;
                r.currentTime = r.nextTime;
                r.next = -1;
            }
            if (seconds <= 0f || r.current < 0)
            {
                r.current = state;
                r.currentTime = startTime;
                return;
            }
            r.next = state;
            r.nextTime = startTime;
            r.fade = seconds;
            r.faded = 0f;
        }

        // ---- time ----

        // Evaluates the animator now, advancing it by deltaTime (0: applies what was set without moving time).
        public void Update(float deltaTime)
        {
            if (Bind()) Advance(deltaTime * speed);
        }

        private void Update()
        {
            if (updateMode == AnimatorUpdateMode.AnimatePhysics) return;
            Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        private void FixedUpdate()
        {
            if (updateMode == AnimatorUpdateMode.AnimatePhysics) Update(Time.fixedDeltaTime);
        }

        private void Advance(float dt)
        {
            if (dt <= 0f) return;
            for (int l = 0; l < m_Run.Length; l++)
            {
                ref LayerRun r = ref m_Run[l];
                if (r.current < 0) continue;
                RuntimeAnimatorController.StateDef cur = State(l, r.current);
                r.currentTime += dt * StateSpeed(cur) / ClipLength(cur);
                if (r.next >= 0)
                {
                    RuntimeAnimatorController.StateDef next = State(l, r.next);
                    r.nextTime += dt * StateSpeed(next) / ClipLength(next);
                    r.faded += dt;
                    if (r.faded >= r.fade)
                    {
                        r.current = r.next;
                        r.currentTime = r.nextTime;
                        r.next = -1;
                    }
                }
                else if (!cur.loop && cur.exitState != null)
                {
                    // The exit fade ends as the clip does (its length in seconds at the state's speed).
                    float rate = Mathf.Abs(StateSpeed(cur));
                    float duration = rate > 0f ? ClipLength(cur) / rate : float.PositiveInfinity;
                    // Unlike Unity, which leaves a state only through the transitions its
                    // controller defines, with their own exit times and durations, this stub fades
                    // into exitState on its own. The fade lasts the lesser of 0.15 s and a quarter
                    // of the clip's duration at the state's speed. For example, a 2 s clip at
                    // speed 1 gets a 0.15 s fade that starts at normalized time 1 - 0.15 / 2 =
                    // 0.925, while a 0.4 s clip gets 0.1 s, starting at 0.75.
                    float fade = Mathf.Min(0.15f, 0.25f * duration);
                    if (r.currentTime >= 1f - fade / duration)
                    {
                        int exit = m_Controller.FindState(l, StringToHash(cur.exitState));
                        if (exit >= 0 && exit != r.current)
                        {
                            r.next = exit;
                            r.nextTime = 0f;
                            r.fade = fade;
                            r.faded = 0f;
                        }
                    }
                }
            }
        }
    }
}
