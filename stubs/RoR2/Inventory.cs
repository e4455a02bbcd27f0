// Stand-in for the host: the game's Inventory, a master's item stacks (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class Inventory : UnityEngine.Networking.NetworkBehaviour
    {
        /// <summary>
        /// The stacks here cover only the items in RoR2Content.Items.all, so any other index reads
        /// 0 and gifts to it are dropped; the game sizes them for every catalogued item.
        /// </summary>
        [SerializeField]
        private int[] itemStacks = new int[RoR2Content.Items.all.Length];

        public int GetItemCount(ItemDef itemDef) => itemDef ? GetItemCount(itemDef.itemIndex) : 0;

        public int GetItemCount(ItemIndex itemIndex)
            => itemIndex >= 0 && (int)itemIndex < itemStacks.Length ? itemStacks[(int)itemIndex] : 0;

        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            if (itemDef) GiveItem(itemDef.itemIndex, count);
        }

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            if (itemIndex < 0 || (int)itemIndex >= itemStacks.Length || count <= 0) return;
            itemStacks[(int)itemIndex] += count;
            Changed();
        }

        public void RemoveItem(ItemIndex itemIndex, int count = 1)
        {
            if (itemIndex < 0 || (int)itemIndex >= itemStacks.Length || count <= 0) return;
            itemStacks[(int)itemIndex] = Mathf.Max(0, itemStacks[(int)itemIndex] - count);
            Changed();
        }

        // The master's body recomputes its stats from the new stacks.
        private void Changed()
        {
            CharacterMaster master = GetComponent<CharacterMaster>();
            CharacterBody body = master ? master.GetBody() : null;
            if (body) body.MarkAllStatsDirty();
        }
    }
}
