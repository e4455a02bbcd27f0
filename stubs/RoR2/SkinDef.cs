// Stand-in for the host: the game's SkinDef, the materials a skin gives a model's renderers (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins = new SkinDef[0];
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];

        // Puts the skin on a copy of its root object: each renderer, found by its path under the root, gets its material.
        internal void Apply(GameObject modelObject)
        {
            foreach (SkinDef baseSkin in baseSkins) if (baseSkin) baseSkin.Apply(modelObject);
            CharacterModel model = modelObject.GetComponent<CharacterModel>();
            foreach (CharacterModel.RendererInfo info in rendererInfos)
            {
                if (!info.renderer || !rootObject) continue;
                string path = PathUnder(rootObject.transform, info.renderer.transform);
                Transform target = path == null ? null : path.Length == 0 ? modelObject.transform : modelObject.transform.Find(path);
                Renderer renderer = target ? target.GetComponent<Renderer>() : null;
                if (!renderer) continue;
                renderer.sharedMaterial = info.defaultMaterial;
                if (!model) continue;
                for (int i = 0; i < model.baseRendererInfos.Length; i++)
                    if (model.baseRendererInfos[i].renderer == renderer) model.baseRendererInfos[i].defaultMaterial = info.defaultMaterial;
            }
        }

        private static string PathUnder(Transform root, Transform t)
        {
            string path = "";
            for (; t; t = t.parent)
            {
                if (t == root) return path;
                path = path.Length == 0 ? t.name : t.name + "/" + path;
            }
            return null;
        }
    }
}
