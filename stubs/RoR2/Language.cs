// Stand-in for the host: the game's Language, the text for each language token (the game can't be had here).
using System.Collections.Generic;

namespace RoR2
{
    public partial class Language
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>The game's language here: every token's text goes to English.</summary>
        internal static Language english { get; } = new Language();

        internal void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        /// <summary>The text for a token; the token itself when it has none.</summary>
        public static string GetString(string token)
            => token != null && english.strings.TryGetValue(token, out string text) ? text : token;
    }
}
