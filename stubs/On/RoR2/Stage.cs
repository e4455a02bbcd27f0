// Stand-in for the host: the hook events generated for the game's Stage (the game's modding API can't be had here).
using System.Collections.Generic;

namespace On.RoR2
{
    public static partial class Stage
    {
        public delegate void orig_RespawnCharacter(global::RoR2.Stage self, global::RoR2.CharacterMaster characterMaster);
        public delegate void hook_RespawnCharacter(orig_RespawnCharacter orig, global::RoR2.Stage self, global::RoR2.CharacterMaster characterMaster);

        private static readonly List<hook_RespawnCharacter> respawnCharacter = new List<hook_RespawnCharacter>();

        public static event hook_RespawnCharacter RespawnCharacter
        {
            add => respawnCharacter.Add(value);
            remove => respawnCharacter.Remove(value);
        }

        // The game's method calls this with its own body as the innermost orig; each hook wraps those added before it.
        internal static void CallRespawnCharacter(global::RoR2.Stage self, global::RoR2.CharacterMaster characterMaster, orig_RespawnCharacter original)
        {
            orig_RespawnCharacter call = original;
            foreach (hook_RespawnCharacter hook in respawnCharacter.ToArray())
            {
                orig_RespawnCharacter inner = call;
                call = (s, m) => hook(inner, s, m);
            }
            call(self, characterMaster);
        }
    }
}
