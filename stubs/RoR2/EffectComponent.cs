// Stand-in for the host: the game's EffectComponent, which marks an effect prefab and holds its spawn data (the game can't be had here).
namespace RoR2
{
    public partial class EffectComponent : UnityEngine.MonoBehaviour
    {
        // Set by EffectManager right after the effect is instantiated, before its Start.
        public EffectData effectData;
    }
}
