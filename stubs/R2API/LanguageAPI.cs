// Stand-in for the host: R2API's LanguageAPI, through which mods give language tokens their text (the game's modding API can't be had here).
using RoR2;

namespace R2API
{
    public static partial class LanguageAPI
    {
        /// <summary>Gives the token its text in the game's language.</summary>
        public static void Add(string key, string value) => Language.english.SetStringByToken(key, value);
    }
}
