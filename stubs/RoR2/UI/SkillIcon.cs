// Stand-in for the host: the game's SkillIcon, the HUD's icon of one of the body's skills (the game can't be had here).
namespace RoR2.UI
{
    public partial class SkillIcon : UnityEngine.MonoBehaviour
    {
        /// <summary>Which of the body's skills this icon shows.</summary>
        public SkillSlot targetSkillSlot;
    }
}
