// Stand-in for the host: the game's ItemDef (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
    }
}
