/*
 * Tests for reading a parsed config tree through Entry and ConfigParser: counting and walking
 * classes, following base classes, reading values of each type, turning arrays into text, item
 * types or typed lists, and finding entries by steps or dotted paths. All tests except the load
 * tests parse the shared Config text. Missing things come back as Entry.Zero, zero, false, null or
 * an empty list. Name lookups ignore case, as "TANK", "turrets" and "cfgvehicles.tank" show.
 */
using Assimp.ConfigParsing;
using Xunit;

namespace Assimp.Tests;

/// <summary>
/// Reading a loaded config: the class tree, typed values, arrays and navigation.
/// </summary>
public class ConfigTreeTests
{
    /// <summary>
    /// Four quote marks open the raw string because the text holds three quotes in a row. Inside a
    /// config string a doubled quote reads as one. big is above int.MaxValue (2147483647), so it is
    /// stored as Int64. tags mixes every item type, including a nested array.
    /// </summary>
    private const string Config = """"
        // A small config with inheritance, values of every type and nested arrays.
        #include "other.hpp"
        class CfgPatches { class Test { units[] = {}; }; };
        class CfgVehicles
        {
            class Car;
            class Base
            {
                name = "Base ""car""";
                speed = 10;
                mass = 1.5;
                big = 5000000000;
                armed = true;
                tags[] = {"a", 1, 2.5, {3, "b"}, false};
                nums[] = {1, 2.5, 3000000000};
                class Turrets {};
            };
            /* derived */
            class Tank: Base { speed = 20; };
        };
        """";

    /// <summary>
    /// The root counts two entries, CfgPatches and CfgVehicles, so the #include line and the
    /// comments add none. Index 1 is CfgVehicles, so entries keep file order.
    /// </summary>
    [Fact]
    public void LoadsCacheAndWalksClassTree()
    {
        using var folder = new TempFolder();
        var root = Entry.Create();
        Assert.True(root.ReadCacheFile(folder.Write("config.cache", Config)));

        Assert.Equal(2ul, root.GetEntryCount());
        var vehicles = root.GetEntry(1);
        Assert.Equal("CfgVehicles", vehicles.GetName());
        Assert.True(vehicles.IsClass());
        Assert.True(vehicles.HasClassChildren());

        var tank = vehicles.FindEntry("TANK");
        // HasClassChildren is false for Tank even though FindEntry finds the inherited Turrets
        // class, so only the class's own children count.
        Assert.False(tank.HasClassChildren());
        Assert.Equal("Base", tank.FindBase().GetName());
        Assert.Equal(Entry.Zero, tank.FindBase().FindBase());
        // Turrets and mass come from Base.
        Assert.True(tank.FindEntry("turrets").IsClass());
        Assert.Equal(1.5f, tank.FindEntry("mass").GetFloatValue());

        // The same text read as plain config gives the same tree.
        Assert.Equal(2ul, folder.Parse(Config).GetEntryCount());
    }

    /// <summary>
    /// null stands for a path with no file. The other cases are an unclosed class, a value missing
    /// after =, and an unclosed array; each one must make ReadCacheFile return false.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("class A { x = 1;")]
    [InlineData("class A { x = ; };")]
    [InlineData("x[] = {1, 2;")]
    public void LoadRefusesMissingOrBrokenFile(string text)
    {
        using var folder = new TempFolder();
        var path = text == null ? Path.Combine(folder.Path, "none.cache") : folder.Write("bad.cache", text);

        Assert.False(Entry.Create().ReadCacheFile(path));
    }

    [Fact]
    public void ReadsTypedValues()
    {
        using var folder = new TempFolder();
        var baseClass = folder.Parse(Config).FindEntryPath("CfgVehicles.Base");

        Assert.Equal("Base \"car\"", ConfigParser.IntPtrToString(baseClass.FindTextValue("name")));
        Assert.Equal(10, baseClass.FindIntValue("speed"));
        Assert.Equal(1.5, baseClass.FindDoubleValue("mass"));
        Assert.Equal(5000000000L, baseClass.FindInt64Value("big"));
        Assert.True(baseClass.FindBooleanValue("armed"));
        // The float 1.5 read as an int gives 1.
        Assert.Equal(1, baseClass.FindEntry("mass").GetIntValue());
        Assert.Equal(ConfigParser.Type.Int64, baseClass.FindEntry("big").GetEntryType());

        Assert.Equal("Base \"car\"", ConfigParser.GetValue(baseClass.FindEntry("name")));
        Assert.Equal(10, ConfigParser.GetValue(baseClass.FindEntry("speed")));
        // GetValue boxes each value by its stored type: mass comes back as a float, not a double,
        // and big as a long.
        Assert.Equal(1.5f, ConfigParser.GetValue(baseClass.FindEntry("mass")));
        Assert.Equal(5000000000L, ConfigParser.GetValue(baseClass.FindEntry("big")));
        Assert.Equal(true, ConfigParser.GetValue(baseClass.FindEntry("armed")));
    }

    [Fact]
    public void MissingValuesReadAsZero()
    {
        using var folder = new TempFolder();
        var baseClass = folder.Parse(Config).FindEntryPath("CfgVehicles.Base");

        // FindTextValue gives Entry.Zero for a missing name. For the int speed it gives a value
        // that IntPtrToString turns into null.
        Assert.Equal(Entry.Zero, baseClass.FindTextValue("none"));
        Assert.Null(ConfigParser.IntPtrToString(baseClass.FindTextValue("speed")));
        Assert.Equal(0, baseClass.FindIntValue("none"));
        Assert.False(baseClass.FindBooleanValue("none"));
        Assert.Null(ConfigParser.GetValue(baseClass));
        Assert.Null(ConfigParser.GetValue(Entry.Zero));
    }

    /// <summary>
    /// Nested arrays print as "{3,b}", with no quotes or spaces, and false prints as "False". The
    /// type list has eight entries for five items: the nested array's Int and Text follow its Array
    /// entry, and Unknown comes before the outer Bool.
    /// </summary>
    [Fact]
    public void ReadsArraysAsTextTypesAndLists()
    {
        using var folder = new TempFolder();
        var baseClass = folder.Parse(Config).FindEntryPath("CfgVehicles.Base");
        var tags = baseClass.FindEntry("tags");

        Assert.Equal(new[] { "a", "1", "2.5", "{3,b}", "False" }, ConfigParser.ParseArray(tags));

        var types = new List<ConfigParser.Type>();
        Assert.Equal(new[] { "a", "1", "2.5", "{3,b}", "False" }, ConfigParser.ParseArrayWithItemTypes(tags, types));
        Assert.Equal(new[]
        {
            ConfigParser.Type.Text, ConfigParser.Type.Int, ConfigParser.Type.Float, ConfigParser.Type.Array,
            ConfigParser.Type.Int, ConfigParser.Type.Text, ConfigParser.Type.Unknown, ConfigParser.Type.Bool
        }, types);

        Assert.Equal(new[] { 1f, 2.5f, 3e9f }, ConfigParser.GetList<float>(baseClass.FindEntry("nums")));
        // As longs, 2.5 becomes 2 and 3000000000 fits. FindList<string> and FindList<bool> keep
        // only the items of their own type, so tags gives just "a" and just false.
        Assert.Equal(new[] { 1L, 2L, 3000000000L }, ConfigParser.FindList<long>(baseClass, "nums"));
        Assert.Equal(new[] { "a" }, ConfigParser.FindList<string>(baseClass, "tags"));
        Assert.Equal(new[] { false }, ConfigParser.FindList<bool>(baseClass, "tags"));
    }

    [Fact]
    public void ArrayReadersAnswerNonArrays()
    {
        using var folder = new TempFolder();
        var baseClass = folder.Parse(Config).FindEntryPath("CfgVehicles.Base");

        // A class or a plain value is not an array, so both readers give null. An empty units[] =
        // {} gives an empty list, not null.
        Assert.Null(ConfigParser.ParseArray(baseClass));
        Assert.Null(ConfigParser.ParseArrayWithItemTypes(baseClass.FindEntry("speed"), new List<ConfigParser.Type>()));
        Assert.Empty(ConfigParser.FindList<int>(baseClass, "none"));
        Assert.Empty(ConfigParser.FindList<string>(baseClass, "nums"));
        var units = folder.Parse(Config).FindEntryPath("CfgPatches.Test.units");
        Assert.Empty(ConfigParser.ParseArray(units));
        Assert.Empty(ConfigParser.ParseArrayWithItemTypes(units, new List<ConfigParser.Type>()));
    }

    /// <summary>
    /// Stepwise FindEntry follows inheritance into Base for mass; FindEntryNoInheritance does not,
    /// and finds only Tank's own SPEED. GetOwnerName gives Test, the only class under CfgPatches.
    /// </summary>
    [Fact]
    public void NavigatesByStepsPathsParentsAndBases()
    {
        using var folder = new TempFolder();
        var root = folder.Parse(Config);
        var tank = root.FindEntryPath("cfgvehicles.tank");

        Assert.Equal(1.5f, ConfigParser.FindEntry(root, "CfgVehicles", "Tank", "mass").GetFloatValue());
        Assert.Equal(Entry.Zero, tank.FindEntryNoInheritance("mass"));
        Assert.Equal(20, tank.FindEntryNoInheritance("SPEED").GetIntValue());
        Assert.Equal(root.FindEntry("CfgVehicles"), tank.FindParent());
        Assert.Equal(Entry.Zero, root.FindParent());
        Assert.Equal("Test", tank.GetOwnerName());
        Assert.Equal("Base", tank.GetBaseClass());
        Assert.True(tank.HasBaseClass());
        Assert.False(tank.FindBase().HasBaseClass());
    }

    /// <summary>
    /// The cases are a missing first step, a missing second step, and a missing step with more
    /// steps after it. Each must give Entry.Zero both stepwise and as a path joined with '.'.
    /// </summary>
    [Theory]
    [InlineData("CfgNone", "Tank")]
    [InlineData("CfgVehicles", "Plane")]
    [InlineData("CfgVehicles", "Plane", "mass")]
    public void NavigationStopsAtMissingStep(string root, string child, params string[] grandchildren)
    {
        using var folder = new TempFolder();
        var config = folder.Parse(Config);

        Assert.Equal(Entry.Zero, ConfigParser.FindEntry(config, root, child, grandchildren));
        Assert.Equal(Entry.Zero, config.FindEntryPath(string.Join('.', new[] { root, child }.Concat(grandchildren))));
    }
}
