// Stand-in for the host: R2API.Utils, the modding API's helpers; the plugins only open the namespace, so it holds just the compatibility level a mod declares (the game's modding API can't be had here).
namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
}
