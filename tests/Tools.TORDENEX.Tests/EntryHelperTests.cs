/*
 * Each test turns one grid row into a one-class patch and checks the text ConfigParser.Save writes
 * for it. ConfigText owns a temporary folder, and `using` deletes it when the test ends. How a
 * value is written depends on the row's Type. For arrays it also depends on the ArrayTypes read
 * from the cache, or, when those are absent, on how each item's text reads.
 */
using Assimp;
using Tools.TORDENEX.Helpers;
using Xunit;

namespace Tools.TORDENEX.Tests;

/// <summary>
/// The config patch text that the rows of pending changes become (EntryHelper.FillEntryVariables,
/// then ConfigParser.Save).
/// </summary>
public class EntryHelperTests
{
    /// <summary>
    /// A new root is built on every call, so a row written earlier leaves nothing in the text
    /// returned here. The row's variables go into a single class named Tank.
    /// </summary>
    private static string WritePatch(ConfigText config, ClassEditorRow row)
    {
        var patch = Assimp.ConfigParsing.Entry.Create();
        EntryHelper.FillEntryVariables(patch.AddClass("Tank"), row);
        return config.Save(patch);
    }

    /// <summary>
    /// A value that doesn't read as its row's type is written as a quoted string, as "abc" under
    /// number and "maybe" under boolean are. Quotes inside a string are doubled: say "hi" becomes
    /// "say ""hi""". 5000000000 is too large for an Int32 but still stays a bare number.
    /// </summary>
    [Theory]
    [InlineData("string", "5", "x = \"5\";")]
    [InlineData("string", "say \"hi\"", "x = \"say \"\"hi\"\"\";")]
    [InlineData("number", "3", "x = 3;")]
    [InlineData("number", "-2.5", "x = -2.5;")]
    [InlineData("number", "5000000000", "x = 5000000000;")]
    [InlineData("number", "abc", "x = \"abc\";")]
    [InlineData("boolean", "True", "x = true;")]
    [InlineData("bool", "false", "x = false;")]
    [InlineData("boolean", "maybe", "x = \"maybe\";")]
    public void ValuesAreWrittenByTheRowsType(string type, string value, string expected)
    {
        using var config = new ConfigText();
        var text = WritePatch(config, new ClassEditorRow { Name = "x", Type = type, Value = value });
        // The leading tab and trailing newline check that the variable sits one level inside class
        // Tank, on a line of its own.
        Assert.Contains("\t" + expected + "\n", text);
    }

    [Fact]
    public void ArrayFromTheCacheKeepsItsItemTypes()
    {
        using var config = new ConfigText();
        var root = config.Parse("class Tank { list[] = {1, \"a\", {2.5, \"b\", {}}, 4}; };");
        // The grid's row, as MainWindow.AddClassVariable makes it from the cache.
        var types = new List<ConfigParser.Type>();
        // The types list starts empty and is handed to the row as ArrayTypes. Joining the items
        // shows that string items lose their quotes in the grid's text.
        var items = ConfigParser.ParseArrayWithItemTypes(root.FindEntry("Tank").FindEntry("list"), types);
        var row = new ClassEditorRow { Name = "list", Type = "array", Value = "{" + string.Join(",", items) + "}", ArrayTypes = types };
        Assert.Equal("{1,a,{2.5,b,{}},4}", row.Value);

        // Edited: the text "a" now reads "7", and an item was added past the known types.
        row.Value = "{1,7,{2.5,b,{}},4,x}";
        // The item "7" sits where the cache had the string "a", so it is written quoted; the
        // cached type wins over how the text reads. The item "x", which has no known type, is also
        // quoted.
        Assert.Contains("\tlist[] = {1, \"7\", {2.5, \"b\", {}}, 4, \"x\"};\n", WritePatch(config, row));
    }

    /// <summary>
    /// With no ArrayTypes, each item is typed by its own text: x is quoted, while true, 2.5 and
    /// 5000000000 stay bare. Empty braces, with or without a space inside, are written as {}.
    /// </summary>
    [Theory]
    [InlineData("{1, x, {true, 2.5, {3}}, 5000000000}", "{1, \"x\", {true, 2.5, {3}}, 5000000000}")]
    [InlineData("{}", "{}")]
    [InlineData("{ }", "{}")]
    public void ArrayMadeInTheProgramTakesTheTypesItsTextReadsAs(string value, string expected)
    {
        using var config = new ConfigText();
        var text = WritePatch(config, new ClassEditorRow { Name = "list", Type = "array", Value = value });
        Assert.Contains("\tlist[] = " + expected + ";\n", text);
    }
}
