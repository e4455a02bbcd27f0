// Stand-in for the host: the game's HitBoxGroup, the named set of hitboxes an OverlapAttack covers (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }
}
