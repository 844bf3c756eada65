/*
 * Converts a wildcard string into a Regex by walking it one character at a time, so "a*.txt"
 * becomes the pattern a.*\.txt.
 */
using System.Text.RegularExpressions;

namespace Tools.ModelExchanger.Plugins.Common.Helpers
{
    public class WildcardHelper
    {
        public static Regex TranslateWildcardToRegex(string wildCard, RegexOptions options = RegexOptions.None)
        {
            // These characters are escaped so they match literally; '*' and '?' are handled before
            // this check.
            string specials = "^-.|\\/+?*{}$#()[]";

            string pattern = string.Empty;
            for (int i = 0; i < wildCard.Length; i++)
            {
                char c = wildCard[i];
                if (c == '*')
                {
                    pattern += ".*";
                }
                else if (c == '?')
                {
                    pattern += ".";
                }
                else if (specials.Contains(c))
                {
                    pattern += "\\" + c;
                }
                else
                {
                    pattern += c;
                }
            }

            // The pattern has no ^ or $ anchors, so a match may occur anywhere in the input, and
            // an empty wildcard matches every string.
            return new Regex(pattern, options);
        }
    }
}
