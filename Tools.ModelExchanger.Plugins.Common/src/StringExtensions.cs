/*
 * Wraps the static string null and whitespace checks as extension methods and adds Hyphenate.
 */
namespace Tools.ModelExchanger.Plugins.Common;

using System.Globalization;
public static class StringExtensions
{
    public static bool IsNullOrWhiteSpace(this string s)
    {
        return string.IsNullOrWhiteSpace(s);
    }

    public static bool IsNullOrEmpty(this string s)
    {
        return string.IsNullOrEmpty(s);
    }

    public static bool IsNotNullOrWhiteSpace(this string s)
    {
        return !string.IsNullOrWhiteSpace(s);
    }

    public static bool IsNotNullOrEmpty(this string s)
    {
        return !string.IsNullOrEmpty(s);
    }

    public static string Hyphenate(this string s)
    {
        // Only spaces are replaced before the invariant lowercase, so "Model Exchanger" becomes
        // "model-exchanger" while tabs remain.
        return s.Replace(" ", "-", StringComparison.InvariantCulture).ToLower(CultureInfo.InvariantCulture);
    }


}
