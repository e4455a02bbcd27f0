// Stand-in for the host: the game's BaseAI (the game can't be had here).
namespace RoR2.CharacterAI
{
    public partial class BaseAI : UnityEngine.MonoBehaviour
    {
    }
}
