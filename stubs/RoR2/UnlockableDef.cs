// Stand-in for the host: the game's UnlockableDef, something a profile unlocks (the game can't be had here).
namespace RoR2
{
    public partial class UnlockableDef : UnityEngine.ScriptableObject
    {
    }
}
