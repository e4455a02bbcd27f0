using UnityEngine;

namespace EvriNia.Modules
{
    internal static class Materials
    {
        /// <summary>
        /// The game's own character shader (HGStandard). VanillaAssets.Preload loads it by
        /// address; until then, or if that fails, it is looked up by name when first needed.
        /// </summary>
        internal static Shader hotpoo;

        private const string HotpooShaderName = "Hopoo Games/Deferred/Standard";

        /// <summary>
        /// Moves a material made with Unity's standard shader onto the game's shader, in place,
        /// carrying its normal map and emission over to the game shader's own properties. A
        /// material already on the game's shader, or no shader at all, leaves it as it is.
        /// </summary>
        internal static Material ConvertDefaultShaderToHopoo(Material material)
        {
            if (!material) return material;

            if (!hotpoo) hotpoo = Shader.Find(HotpooShaderName);
            if (!hotpoo)
            {
                Log.Warning("The game's standard shader is missing, so " + material.name + " keeps its own.");
                return material;
            }
            if (material.shader == hotpoo) return material;

            // Read before the switch: the game's shader has no properties by these names.
            Texture normalMap = material.HasProperty("_BumpMap") ? material.GetTexture("_BumpMap") : null;
            Texture emissionMap = material.HasProperty("_EmissionMap") ? material.GetTexture("_EmissionMap") : null;
            Color emission = material.HasProperty("_EmissionColor") ? material.GetColor("_EmissionColor") : Color.black;

            material.shader = hotpoo;

            // _Color and _MainTex share their names between the two shaders and stay as they are.
            if (normalMap) material.SetTexture("_NormalTex", normalMap);
            if (emissionMap) material.SetTexture("_EmTex", emissionMap);
            material.SetColor("_EmColor", emission);
            // Dithering lets the game fade the model when the camera comes close.
            material.EnableKeyword("DITHER");
            return material;
        }
    }
}
