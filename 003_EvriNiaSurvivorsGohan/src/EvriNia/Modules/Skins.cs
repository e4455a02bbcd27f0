using RoR2;
using UnityEngine;

namespace EvriNia.Modules
{
    internal static class Skins
    {
        /// <summary>
        /// A skin that gives the model under root the given renderers and materials. The name is
        /// also the token shown for the skin.
        /// </summary>
        internal static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            // A copy, so later changes to the model's own list don't change the skin.
            skinDef.rendererInfos = defaultRendererInfos != null
                ? (CharacterModel.RendererInfo[])defaultRendererInfos.Clone()
                : new CharacterModel.RendererInfo[0];
            return skinDef;
        }
    }
}
