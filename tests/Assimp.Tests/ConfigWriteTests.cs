/*
 * Tests for building a tree in code through ConfigParser and Entry: a CfgPatches patch, classes in
 * each declaration form, values of every type changed after being added, and a mixed array holding
 * a nested one. The tree is saved, parsed back and saved again, and the second text must equal the
 * first, so the writer's output survives a round trip. Other tests check that bad targets are
 * refused, and that log lines, including parse errors with file and line, reach a callback
 * installed through OverrideDefaultLogger.
 */
using System.Runtime.InteropServices;
using Assimp.ConfigParsing;
using Xunit;

namespace Assimp.Tests;

/// <summary>
/// Building a config patch, saving it and reading it back; routing log messages.
/// </summary>
public class ConfigWriteTests
{
    [Fact]
    public void BuildsPatchThatSavesAndParsesBack()
    {
        using var folder = new TempFolder();
        var root = (Entry)ConfigParser.Create();
        var patch = root.AddClass("CfgPatches").AddClass("MyPatch");
        patch.AddArray("units");
        patch.AddDoubleValue("requiredVersion", 0.1);
        ConfigParser.CreateArray(patch, "requiredAddons", new List<string> { "A3_Data" });

        var vehicles = root.AddClass("CfgVehicles");
        // The expected text shows Car written as class Car; and the empty Plain also as class
        // Plain;. Kid, empty but derived from Car, keeps its {}.
        vehicles.AddClass("Car", "", true);
        vehicles.AddClass("Plain");
        vehicles.AddClass("Kid", "Car");
        var tank = vehicles.AddClass("Tank");
        // SetBaseClass gives an already created class its base; FindBase on the read-back Tank
        // confirms it.
        Assert.True(tank.SetBaseClass("Car"));
        // Each Add call returns the new entry, so the Set call changes it at once, and only the
        // set values reach the file: displayName becomes Tank "X", not T.
        tank.AddTextValue("displayName", "T").SetTextValue("Tank \"X\"");
        tank.AddIntValue("crew", 1).SetIntValue(3);
        tank.AddInt64Value("big", 1).SetInt64Value(5000000000);
        tank.AddFloatValue("mass", 1).SetFloatValue(2.5f);
        tank.AddDoubleValue("ratio", 1).SetDoubleValue(0.25);
        tank.AddBooleanValue("armed", false).SetBooleanValue(true);
        var mixed = tank.AddArray("mixed");
        mixed.AddIntArrayElement(1);
        mixed.AddFloatArrayElement(2.5f);
        mixed.AddDoubleArrayElement(0.5);
        mixed.AddInt64ArrayElement(5000000000);
        mixed.AddBooleanArrayElement(true);
        mixed.AddTextArrayElement("x");
        // AddArrayElementItem returns a nested array, filled through the SubArray methods. It
        // reads back as one item, "{4,1.5,0.75,6000000000,False,y}".
        var sub = mixed.AddArrayElementItem();
        sub.AddIntSubArrayElement(4);
        sub.AddFloatSubArrayElement(1.5f);
        sub.AddDoubleSubArrayElement(0.75);
        sub.AddInt64SubArrayElement(6000000000);
        sub.AddBooleanSubArrayElement(false);
        sub.AddTextSubArrayElement("y");
        Assert.True(ConfigParser.SetNoParenthesisIfEmpty(root, true));

        var path = Path.Combine(folder.Path, "config.cpp");
        Assert.True(ConfigParser.Save(root, path));
        var text = File.ReadAllText(path);
        Assert.Contains("class Car;", text);
        Assert.Contains("class Plain;", text);
        Assert.Contains("class Kid: Car {};", text);
        Assert.Contains("requiredAddons[] = {\"A3_Data\"};", text);

        // What was saved parses back to a tree that saves to the same text.
        var back = Entry.Create();
        Assert.True(ConfigParser.Parse(back, path));
        var againPath = Path.Combine(folder.Path, "again.cpp");
        Assert.True(ConfigParser.Save(back, againPath));
        // The second save must match the first save's text exactly, so parsing loses nothing the
        // writer puts out.
        Assert.Equal(text, File.ReadAllText(againPath));

        var tankBack = back.FindEntryPath("CfgVehicles.Tank");
        Assert.Equal("Car", tankBack.FindBase().GetName());
        Assert.Equal("Tank \"X\"", ConfigParser.IntPtrToString(tankBack.FindTextValue("displayName")));
        Assert.Equal(5000000000L, tankBack.FindInt64Value("big"));
        Assert.Equal(new[] { "1", "2.5", "0.5", "5000000000", "True", "x", "{4,1.5,0.75,6000000000,False,y}" },
            ConfigParser.ParseArray(tankBack.FindEntry("mixed")));
    }

    [Fact]
    public void BuildRefusesBadTargets()
    {
        using var folder = new TempFolder();
        var root = (Entry)ConfigParser.Create();
        var value = root.AddIntValue("x", 1);

        // Save returns false when the target folder does not exist.
        Assert.False(ConfigParser.Save(root, Path.Combine(folder.Path, "missing", "config.cpp")));
        // CreateArray gives Entry.Zero for a name already used by the int x, for a null list and
        // for an empty list.
        Assert.Equal(Entry.Zero, ConfigParser.CreateArray(root, "x", new List<int> { 1 }));
        Assert.Equal(Entry.Zero, ConfigParser.CreateArray<int>(root, "y", null));
        Assert.Equal(Entry.Zero, ConfigParser.CreateArray(root, "z", new List<int>()));
        // Only a class can take SetNoParenthesisIfEmpty; a value or Entry.Zero gives false, and
        // AddClass or AddIntValue on a non-class gives Entry.Zero.
        Assert.False(ConfigParser.SetNoParenthesisIfEmpty(value, true));
        Assert.False(ConfigParser.SetNoParenthesisIfEmpty(Entry.Zero, true, true));
        Assert.Equal(Entry.Zero, value.AddClass("Inner"));
        Assert.Equal(Entry.Zero, Entry.Zero.AddIntValue("x", 1));
    }

    /// <summary>
    /// Written by the logging callback and read by the assertions, so both sides lock it.
    /// </summary>
    private static readonly List<string> Messages = new();

    // Kept for the life of the test run: the native side holds only the function pointer.
    private static readonly ConfigParser.LoggingFunctionPointer Callback = message =>
    {
        lock (Messages) { Messages.Add(message); }
    };

    [Fact]
    public void LogMessagesAndParseErrorsReachTheLogger()
    {
        using var folder = new TempFolder();
        // The finally block below clears the override even when an assertion inside the try fails.
        ConfigParser.OverrideDefaultLogger(Marshal.GetFunctionPointerForDelegate(Callback));
        try
        {
            ConfigParser.Logger("hello");
            // The bad value sits on the third line of bad.cpp, so the parse error must name
            // bad.cpp(3).
            Assert.False(ConfigParser.Parse(Entry.Create(), folder.Write("bad.cpp", "class A\n{\n    x = ;\n};")));
            // Each failed lookup logs "Could not find" with the first step that is missing:
            // CfgNone, then Plane rather than wings after it, then Trailer under the found Car.
            ConfigParser.FindEntry(Entry.Create(), "CfgNone", "X");
            var vehicles = folder.Parse("class CfgVehicles { class Car { fuel = 0.75; }; };");
            ConfigParser.FindEntry(vehicles, "CfgVehicles", "Plane", "wings");
            ConfigParser.FindEntry(vehicles, "CfgVehicles", "Car", "Trailer");
        }
        finally
        {
            ConfigParser.OverrideDefaultLogger(IntPtr.Zero);
        }

        lock (Messages)
        {
            Assert.Contains("hello", Messages);
            Assert.Contains(Messages, m => m.Contains("bad.cpp(3)"));
            Assert.Contains(Messages, m => m.StartsWith("Could not find CfgNone"));
            Assert.Contains(Messages, m => m.StartsWith("Could not find Plane"));
            Assert.Contains(Messages, m => m.StartsWith("Could not find Trailer"));
        }
    }
}
