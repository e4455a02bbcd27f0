// Stand-in for the host: the game's BuffCatalog, which numbers the game's own buffs and those of the content packs (the game can't be had here).
using System.Collections.Generic;

namespace RoR2
{
    public static partial class BuffCatalog
    {
        private static BuffDef[] buffDefs = new BuffDef[0];
        private static readonly Dictionary<string, BuffIndex> byName = new Dictionary<string, BuffIndex>();

        static BuffCatalog() => SetBuffDefs(new BuffDef[0]);

        public static int buffCount => buffDefs.Length;

        // The game's own buffs come first, then the given ones, each numbered by its place.
        public static void SetBuffDefs(BuffDef[] newBuffDefs)
        {
            var all = new List<BuffDef>(RoR2Content.Buffs.all);
            foreach (BuffDef def in newBuffDefs ?? new BuffDef[0])
                if (def && !all.Contains(def)) all.Add(def);
            buffDefs = all.ToArray();
            byName.Clear();
            for (int i = 0; i < buffDefs.Length; i++)
            {
                buffDefs[i].buffIndex = (BuffIndex)i;
                byName[buffDefs[i].name] = (BuffIndex)i;
            }
        }

        public static BuffIndex FindBuffIndex(string buffName)
            => buffName != null && byName.TryGetValue(buffName, out BuffIndex index) ? index : BuffIndex.None;

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
            => buffIndex >= 0 && (int)buffIndex < buffDefs.Length ? buffDefs[(int)buffIndex] : null;
    }
}
