using System.Globalization;
using Assimp.ConfigParsing;

namespace Tools.TORDENEX;

/// <summary>
/// Text rules of class paths ("configFile &gt;&gt; CfgA &gt;&gt; B"), of the grid's values and of
/// batch CSV lines.
/// </summary>
public static class StringHelper
{
    /// <summary>
    /// The class names from the top-level class down to the entry, whose own name is given; the
    /// nameless root is left out. For B inside CfgA this is ["CfgA", "B"].
    /// </summary>
    public static string[] CreateClassesList(Entry entry, string name)
    {
        var classes = new List<string> { name };
        for (var parent = entry.FindParent(); parent.FindParent() != Entry.Zero; parent = parent.FindParent())
        {
            classes.Insert(0, parent.GetName());
        }

        return classes.ToArray();
    }

    /// <summary>
    /// The names trimmed and joined with " &gt;&gt; ", e.g. ["configFile ", " CfgA"] gives
    /// "configFile &gt;&gt; CfgA".
    /// </summary>
    public static string CreateClassPath(string[] classes)
    {
        return string.Join(" >> ", classes.Select(x => x.Trim()));
    }

    /// <summary>
    /// The index of the second occurrence of the character, or -1 when it occurs less than twice.
    /// </summary>
    public static int SecondIndexOf(string text, char value)
    {
        var first = text.IndexOf(value);
        return first < 0 ? -1 : text.IndexOf(value, first + 1);
    }

    /// <summary>
    /// The path in the form the breadcrumb copy writes: the root is always configFile and every
    /// class after it is quoted, e.g. "configFile &gt;&gt; CfgA &gt;&gt; B" gives
    /// configFile &gt;&gt; "CfgA" &gt;&gt; "B".
    /// </summary>
    public static void CreateConfigPath(string path, out string configPath)
    {
        configPath = "configFile" + string.Concat(path.Replace("\"", "").Split(">>").Skip(1)
            .Select(x => " >> \"" + x.Trim() + "\""));
    }

    /// <summary>
    /// Splits at the last separator into the parent path and the class name, both trimmed, e.g.
    /// "configFile &gt;&gt; CfgA &gt;&gt; B" gives ["configFile &gt;&gt; CfgA", "B"]. Without a
    /// separator the parent path is "".
    /// </summary>
    public static string[] SplitAt(string path, string separator)
    {
        var index = path.LastIndexOf(separator, StringComparison.Ordinal);
        if (index < 0)
        {
            return new[] { "", path.Trim() };
        }

        return new[] { path.Substring(0, index).Trim(), path.Substring(index + separator.Length).Trim() };
    }

    /// <summary>
    /// The grid's type name for a value: "array" when it starts with a brace, "boolean" for true or
    /// false, "number" when it reads as a number (with a '.' as a real number, otherwise as a whole
    /// one, as TryParsingNewValue checks them), else "string".
    /// </summary>
    public static string DetermineValueType(string value)
    {
        if (value.StartsWith('{'))
        {
            return "array";
        }

        if (bool.TryParse(value, out _))
        {
            return "boolean";
        }

        var isNumber = value.Contains('.')
            ? double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
            : long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
        return isNumber ? "number" : "string";
    }

    /// <summary>
    /// The fields of a line that BatchFilterWindow's WriteCSVFile writes:
    /// EntryType,ConfigPath,Name,Value. Everything after the third comma is the value, so an array
    /// keeps its commas, e.g. ",configFile &gt;&gt; CfgA,list,{1,{2,3}}" gives four fields, the
    /// last "{1,{2,3}}". A line with fewer commas gives fewer fields; no line gives null.
    /// </summary>
    public static string[]? CreateFields(string? line)
    {
        return line?.Split(',', 4);
    }
}
