// Stand-in for the host: the game's ModelSkinController, a model's skins (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;

        // The game puts the chosen skin (here the first one) on a model as it comes to the scene.
        private void Start()
        {
            if (currentSkinIndex < 0) ApplySkin(0);
        }

        internal void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
        }
    }
}
