/*
 * These tests check StringHelper's path splitting, joining and quoting, its type guessing and its
 * CSV field splitting, using fixed strings and one parsed config. The strings have the same forms
 * the tree, the inheritance list and the exported CSV lines use.
 */
using Xunit;

namespace Tools.TORDENEX.Tests;

/// <summary>
/// The path, value and CSV rules the tree, the inheritance list, the patch export and the batch
/// import rest on.
/// </summary>
public class StringHelperTests
{
    [Fact]
    public void ClassPathsOfEntriesMatchTreePaths()
    {
        using var config = new ConfigText();
        var root = config.Parse("class CfgA { class B { class C {}; }; };");
        var a = root.FindEntry("CfgA");
        var c = a.FindEntry("B").FindEntry("C");

        // Given an entry and its name, CreateClassesList climbs to the top-level class and returns
        // the names root-first. The configFile root is not part of the list.
        Assert.Equal(new[] { "CfgA" }, StringHelper.CreateClassesList(a, "CfgA"));
        Assert.Equal(new[] { "CfgA", "B", "C" }, StringHelper.CreateClassesList(c, "C"));
        // The inheritance list and the suggested classes build their paths this way; the tree
        // writes "configFile >> CfgA >> B >> C" for the same class.
        Assert.Equal("configFile >> CfgA >> B >> C",
            "configFile >> " + StringHelper.CreateClassPath(StringHelper.CreateClassesList(c, "C")));
        // The split pieces still carry spaces ("configFile ", " CfgA ", " B"), yet the result
        // matches the spaced path above. So spaced and unspaced pieces both join into the same "
        // >> " path.
        Assert.Equal("configFile >> CfgA >> B",
            StringHelper.CreateClassPath("configFile >> CfgA >> B".Split(">>")));
    }

    /// <summary>
    /// The result is the index of the second character of the first "&gt;&gt;". In
    /// "configFile&gt;&gt;CfgA&gt;&gt;B" the first '&gt;' is at 10, so the result is 11. A path
    /// with no separator, or with only a single '&gt;', gives -1.
    /// </summary>
    [Theory]
    [InlineData("configFile>>CfgA>>B", 11)]
    [InlineData("CfgA>>B", 5)]
    [InlineData("B", -1)]
    [InlineData("a>b", -1)]
    public void SecondIndexOfFindsTheEndOfTheFirstSeparator(string path, int expected)
    {
        Assert.Equal(expected, StringHelper.SecondIndexOf(path, '>'));
    }

    /// <summary>
    /// Every class name after the root is wrapped in quotes. A name that is already quoted is left
    /// as it is, and a bare root passes through unchanged.
    /// </summary>
    [Theory]
    [InlineData("configFile >> CfgA >> B", "configFile >> \"CfgA\" >> \"B\"")]
    [InlineData("configFile >> \"CfgA\"", "configFile >> \"CfgA\"")]
    [InlineData("configFile", "configFile")]
    public void ConfigPathQuotesEveryClassAfterTheRoot(string path, string expected)
    {
        StringHelper.CreateConfigPath(path, out var configPath);
        Assert.Equal(expected, configPath);
    }

    /// <summary>
    /// The split is made at the last separator, and spaces around it are dropped. A path with no
    /// separator gives an empty parent.
    /// </summary>
    [Theory]
    [InlineData("configFile >> CfgA >> New", "configFile >> CfgA", "New")]
    [InlineData("configFile>>New", "configFile", "New")]
    [InlineData("New", "", "New")]
    public void SplitAtGivesParentPathAndClassName(string path, string parent, string name)
    {
        Assert.Equal(new[] { parent, name }, StringHelper.SplitAt(path, ">>"));
    }

    /// <summary>
    /// A value in braces is an array, and true or false in any case is a boolean. Whole and decimal
    /// numbers are numbers, including those past the Int32 range. A comma as the decimal mark, or a
    /// second dot, makes the value a string.
    /// </summary>
    [Theory]
    [InlineData("{1,{a,b}}", "array")]
    [InlineData("True", "boolean")]
    [InlineData("false", "boolean")]
    [InlineData("-12", "number")]
    [InlineData("5000000000", "number")]
    [InlineData("1.5", "number")]
    [InlineData("1,5", "string")]
    [InlineData("1.5.1", "string")]
    [InlineData("abc", "string")]
    [InlineData("", "string")]
    public void DetermineValueTypeGivesTheGridsTypeNames(string value, string expected)
    {
        Assert.Equal(expected, StringHelper.DetermineValueType(value));
    }

    [Fact]
    public void CsvFieldsKeepTheCommasOfTheValue()
    {
        // The lines WriteCSVFile writes for a changed array, a changed text and an added class.
        Assert.Equal(new[] { "", "configFile >> CfgA", "list", "{1,{2,3}}" },
            StringHelper.CreateFields(",configFile >> CfgA,list,{1,{2,3}}"));
        Assert.Equal(new[] { "", "configFile >> CfgA", "text", "a, b" },
            StringHelper.CreateFields(",configFile >> CfgA,text,a, b"));
        Assert.Equal(new[] { "C", "configFile >> CfgA", "New", "configFile>>CfgA>>Base" },
            StringHelper.CreateFields("C,configFile >> CfgA,New,configFile>>CfgA>>Base"));
        Assert.Equal(2, StringHelper.CreateFields("C,configFile")!.Length);
        Assert.Null(StringHelper.CreateFields(null));
    }
}
