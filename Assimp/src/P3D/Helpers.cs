using System.Text.RegularExpressions;

namespace Assimp.P3D
{
    /// <summary>
    /// Named selection matching for levels.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Converts a file-style wildcard to a regular expression: '*' matches any run of
        /// characters, '?' one character, and other special characters match as literal text.
        /// The pattern matches the whole name.
        /// </summary>
        public static Regex TranslateWildcardToRegex(string wildCard)
        {
            string specials = "^-.|\\/+?*{}$#()[]";

            string pattern = string.Empty;
            foreach (char c in wildCard)
            {
                if (c == '*') { pattern += ".*"; }
                else if (c == '?') { pattern += "."; }
                else if (specials.IndexOf(c) >= 0) { pattern += "\\" + c; }
                else { pattern += c; }
            }

            return new Regex("^" + pattern + "$");
        }

        /// <summary>
        /// An absent selection reads as an empty name and never matches.
        /// </summary>
        public static bool NamedSelectionMatch(string name, Regex regex)
        {
            return !string.IsNullOrEmpty(name) && regex.IsMatch(name);
        }
    }
}
