// Stand-in for the host: the hook events generated for the game's CharacterBody (the game's modding API can't be had here).
using System.Collections.Generic;

namespace On.RoR2
{
    public static partial class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);

        private static readonly List<hook_RecalculateStats> recalculateStats = new List<hook_RecalculateStats>();

        public static event hook_RecalculateStats RecalculateStats
        {
            add => recalculateStats.Add(value);
            remove => recalculateStats.Remove(value);
        }

        // The game's method calls this with its own work as the innermost orig; each hook wraps those added before it.
        internal static void CallRecalculateStats(global::RoR2.CharacterBody self, orig_RecalculateStats original)
        {
            orig_RecalculateStats call = original;
            foreach (hook_RecalculateStats hook in recalculateStats.ToArray())
            {
                orig_RecalculateStats inner = call;
                call = body => hook(inner, body);
            }
            call(self);
        }
    }
}
