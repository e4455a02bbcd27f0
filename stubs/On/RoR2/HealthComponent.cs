// Stand-in for the host: the hook events generated for the game's HealthComponent (the game's modding API can't be had here).
using System.Collections.Generic;

namespace On.RoR2
{
    public static partial class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        private static readonly List<hook_TakeDamage> takeDamage = new List<hook_TakeDamage>();

        public static event hook_TakeDamage TakeDamage
        {
            add => takeDamage.Add(value);
            remove => takeDamage.Remove(value);
        }

        // The game's method calls this with its own work as the innermost orig; each hook wraps those added before it.
        internal static void CallTakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamage original)
        {
            orig_TakeDamage call = original;
            foreach (hook_TakeDamage hook in takeDamage.ToArray())
            {
                orig_TakeDamage inner = call;
                call = (health, info) => hook(inner, health, info);
            }
            call(self, damageInfo);
        }
    }
}
