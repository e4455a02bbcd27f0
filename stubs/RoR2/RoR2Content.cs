// Stand-in for the host: the game's RoR2Content, its own buffs and items that the code uses (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public static partial class RoR2Content
    {
        public static class Buffs
        {
            // Hits on a body with it are rejected.
            public static readonly BuffDef HiddenInvincibility = Make("bdHiddenInvincibility", false, true);

            internal static readonly BuffDef[] all = { HiddenInvincibility };

            private static BuffDef Make(string name, bool canStack, bool isHidden)
            {
                BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
                def.name = name;
                def.canStack = canStack;
                def.isHidden = isHidden;
                return def;
            }
        }

        public static class Items
        {
            // Each stack gives one more jump.
            public static readonly ItemDef Feather = Make("Feather", 0);

            internal static readonly ItemDef[] all = { Feather };

            private static ItemDef Make(string name, int index)
            {
                ItemDef def = ScriptableObject.CreateInstance<ItemDef>();
                def.name = name;
                def.itemIndex = (ItemIndex)index;
                return def;
            }
        }
    }
}
