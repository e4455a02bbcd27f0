// Stand-in for the host: the game's HurtBoxGroup, the hurtboxes of a body's model (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;

        private void Awake()
        {
            for (short i = 0; i < hurtBoxes.Length; i++)
            {
                if (!hurtBoxes[i]) continue;
                hurtBoxes[i].hurtBoxGroup = this;
                hurtBoxes[i].indexInGroup = i;
            }
        }
    }
}
