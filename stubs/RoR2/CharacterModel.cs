// Stand-in for the host: the game's CharacterModel, a body's model with its renderers (the game can't be had here).
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public partial class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public int invisibilityCount { get; set; }

        // A model under a body belongs to it when the prefab did not say.
        private void Awake()
        {
            if (!body) body = GetComponentInParent<CharacterBody>();
        }
    }
}
