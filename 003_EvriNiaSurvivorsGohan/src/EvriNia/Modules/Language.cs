using R2API;

namespace EvriNia.Modules
{
    internal static class Language
    {
        /// <summary>
        /// Gives the token its text in the game's language, so the game shows the text wherever
        /// the token is named.
        /// </summary>
        internal static void Add(string token, string text)
        {
            LanguageAPI.Add(token, text);
        }
    }
}
