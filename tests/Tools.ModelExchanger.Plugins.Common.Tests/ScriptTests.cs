/*
 * Compiles C# source files into DLLs with CSharpScriptCompilerHelper and loads them through the
 * plugin AssemblyLoadContext (aliased ScriptLoadContext). The tests check that the concrete class
 * is instantiated, that several files join into one library, and that failures come back as false.
 * They also check type scanning when base classes live only in the plugin folder, and
 * MultiFileChecksum. Each context is unloaded at the end of its test.
 */
using System.Reflection;
using Microsoft.CodeAnalysis;
using Tools.ModelExchanger.Plugins.Common.Script;
using Xunit;
using ScriptLoadContext = Tools.ModelExchanger.Plugins.Common.Script.AssemblyLoadContext;

namespace Tools.ModelExchanger.Plugins.Common.Tests;

public class ScriptTests
{
    /// <summary>
    /// An abstract base class plus one concrete subclass, so Square is the only class that can be
    /// instantiated as IDisposable.
    /// </summary>
    private const string Shapes =
        "public abstract class Shape : System.IDisposable { public void Dispose() { } }\n" +
        "public class Square : Shape { }\n";

    [Fact]
    public async Task Compile_WithDefaults_LoadsTheConcreteClassOfTheScript()
    {
        using var temp = new TempFolder();
        var dll = Path.Combine(temp.Path, "cache", "shapes.dll");

        // The cache folder under the DLL path is not created by the test beforehand.
        Assert.True(await CSharpScriptCompilerHelper.Compile(temp.File("shapes.cs", Shapes), assemblyFileName: dll));

        var context = new ScriptLoadContext(Path.GetDirectoryName(dll)!, temp.Path, dll, "test", true);
        var instance = await LoadHelper.InstantiateClassFromAssembly<IDisposable>(context.LoadFromPath(dll)!);
        Assert.Equal("Square", instance?.GetType().Name);
        context.Unload();
    }

    /// <summary>
    /// Three ways to fail: a syntax error, a null source, and a DLL path whose folder is really a
    /// file. Both Compile and CompileMulti must return false.
    /// </summary>
    [Theory]
    [InlineData("public class Broken {", null)]
    [InlineData(null, null)]
    [InlineData(Shapes, "folder-is-a-file/shapes.dll")]
    public async Task Compile_FailsOnBadSourceOrUnsavedAssembly(string? source, string? dllName)
    {
        using var temp = new TempFolder();
        // A plain file takes the name that the third case uses as a folder, so that DLL cannot be
        // saved.
        temp.File("folder-is-a-file", "");
        var sourcePath = temp.File("script.cs", source);
        var dll = Path.Combine(temp.Path, dllName ?? "script.dll");
        var pdb = temp.File("script.pdb");

        Assert.False(await CSharpScriptCompilerHelper.Compile(sourcePath, assemblyFileName: dll, pdbFileName: pdb));
        Assert.False(await CSharpScriptCompilerHelper.CompileMulti(new[] { sourcePath }, assemblyFileName: dll, pdbFileName: pdb));
    }

    [Fact]
    public async Task CompileMulti_JoinsSeveralScriptsIntoOneLibrary()
    {
        using var temp = new TempFolder();
        var sources = new[]
        {
            temp.File("a.cs", "public class A { public int Value => new B().Value + 1; }"),
            temp.File("b.cs", "public class B { public int Value => 41; }"),
        };
        var dll = Path.Combine(temp.Path, "cache", "ab.dll");

        // A in one file uses B from the other file, so one library resolves both: 41 + 1 gives 42.
        Assert.True(await CSharpScriptCompilerHelper.CompileMulti(sources, assemblyFileName: dll, pdbFileName: Path.ChangeExtension(dll, "pdb")));

        var context = new ScriptLoadContext(Path.GetDirectoryName(dll)!, temp.Path, dll, "test", true);
        dynamic a = Activator.CreateInstance(context.LoadFromPath(dll)!.GetType("A")!)!;
        Assert.Equal(42, (int)a.Value);
        context.Unload();
    }

    [Fact]
    public async Task GetTypes_FindsEachReferenceInThePluginFolder_AndLetsGoOfTheResolveAfterAFailedScan()
    {
        using var temp = new TempFolder();
        var plugin = Directory.CreateDirectory(Path.Combine(temp.Path, "plugin")).FullName;
        var references = new List<MetadataReference>();
        foreach (var name in new[] { "ScanBaseA", "ScanBaseB", "ScanMissing" })
        {
            // The base classes go only into the plugin folder, while ScanMissing goes to the root
            // and is deleted after ScanBad is compiled against it, so C's base cannot be found
            // later.
            var dll = Path.Combine(name == "ScanMissing" ? temp.Path : plugin, name + ".dll");
            Assert.True(await CSharpScriptCompilerHelper.Compile(temp.File(name, $"public class {name} {{ }}"), assemblyFileName: dll));
            references.Add(MetadataReference.CreateFromFile(dll));
        }
        var good = Path.Combine(temp.Path, "ScanGood.dll");
        var bad = Path.Combine(temp.Path, "ScanBad.dll");
        Assert.True(await CSharpScriptCompilerHelper.Compile(temp.File("ScanGood", "public class A : ScanBaseA { } public class B : ScanBaseB { }"), assemblyFileName: good, additionalReferences: references));
        Assert.True(await CSharpScriptCompilerHelper.Compile(temp.File("ScanBad", "public class C : ScanMissing { }"), assemblyFileName: bad, additionalReferences: references));
        File.Delete(Path.Combine(temp.Path, "ScanMissing.dll"));

        var context = new ScriptLoadContext(temp.Path, plugin, good, "test");
        // Both base classes sit only in the plugin folder.
        Assert.Equal(new[] { "A", "B" }, context.GetTypes(Assembly.LoadFile(good)).Select(type => type.Name).Order());
        // The base class of C is gone, so scanning that assembly throws instead of returning a
        // partial list.
        Assert.Throws<ReflectionTypeLoadException>(() => context.GetTypes(Assembly.LoadFile(bad)));
        // After the failed scan the plugin folder is not searched for other loads.
        Assert.Throws<FileNotFoundException>(() => Assembly.Load("ScanBaseA"));
        context.Unload();
    }

    [Fact]
    public void MultiFileChecksum_IgnoresOrderAndSeesChanges()
    {
        using var temp = new TempFolder();
        // Two source files, and a checksum file path inside the test folder.
        var a = temp.File("a.cs", "class A { }");
        var b = temp.File("b.cs", "class B { }");
        var checksumFile = temp.File("ab.checksum");

        using (var written = new MultiFileChecksum(new[] { a, b }, checksumFile))
        {
            // Before WriteChecksum has run, the check does not pass.
            Assert.False(written.CheckSum());
            written.WriteChecksum();
        }

        // The same files in the other order must match the checksum that was written.
        using var check = new MultiFileChecksum(new[] { b, a }, checksumFile);
        Assert.True(check.CheckSum());
        // Appending to a changes its contents, so the stored checksum no longer matches.
        File.AppendAllText(a, "// changed");
        Assert.False(check.CheckSum());
    }
}
