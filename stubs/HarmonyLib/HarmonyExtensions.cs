// Stand-in for the host: the mod loader's own Harmony build has UnpatchSelf, which the package Lib.Harmony lacks (the mod loader can't be had here).
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>Removes every patch this Harmony instance applied.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
