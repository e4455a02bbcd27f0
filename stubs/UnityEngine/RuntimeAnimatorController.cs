// Stand-in for the host: UnityEngine's RuntimeAnimatorController (the engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine
{
    // The controller's content, shared by the animators that play it: layers (with their default weights) and
    // their states (clip length, looping, the parameter that scales their speed, the state they go on to when
    // a non-looping clip ends), the parameters, and the clips. The bundle loader fills it through
    // Animator.AddLayer / AddState / AddParameter; "Base Layer" is layer 0 from the start.
    public partial class RuntimeAnimatorController : Object
    {
        internal sealed class StateDef
        {
            public string name;
            public int shortNameHash;
            public int fullPathHash;
            public float length;
            public bool loop;
            public int speedParameterHash;   // 0: none
            public string exitState;         // null: stays in the state
        }

        internal sealed class LayerDef
        {
            public string name;
            public float defaultWeight;
            public readonly List<StateDef> states = new List<StateDef>();
        }

        internal readonly List<LayerDef> m_Layers = new List<LayerDef>();
        internal readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        internal readonly List<AnimationClip> m_Clips = new List<AnimationClip>();
        internal int m_Version;   // grows with each change, so the animators playing it bind again

        internal RuntimeAnimatorController(string name)
        {
            m_Name = name ?? "";
            m_Layers.Add(new LayerDef { name = "Base Layer", defaultWeight = 1f });
        }

        public AnimationClip[] animationClips => m_Clips.ToArray();

        internal int FindState(int layer, int hash)
        {
            List<StateDef> states = m_Layers[layer].states;
            for (int i = 0; i < states.Count; i++)
                if (states[i].shortNameHash == hash || states[i].fullPathHash == hash) return i;
            return -1;
        }

        internal int FindParameter(int hash)
        {
            for (int i = 0; i < m_Parameters.Count; i++)
                if (m_Parameters[i].nameHash == hash) return i;
            return -1;
        }
    }
}
