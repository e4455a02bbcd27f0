// Stand-in for the host: the hook events generated for the game's HUD (the game's modding API can't be had here).
using System.Collections.Generic;

namespace On.RoR2.UI
{
    public static partial class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);

        private static readonly List<hook_Awake> awake = new List<hook_Awake>();

        public static event hook_Awake Awake
        {
            add => awake.Add(value);
            remove => awake.Remove(value);
        }

        // The game's method calls this with its own body as the innermost orig; each hook wraps those added before it.
        internal static void CallAwake(global::RoR2.UI.HUD self, orig_Awake original)
        {
            orig_Awake call = original;
            foreach (hook_Awake hook in awake.ToArray())
            {
                orig_Awake inner = call;
                call = s => hook(inner, s);
            }
            call(self);
        }
    }
}
