using Tools.ModelExchanger.Plugins.Common.Script;
using Xunit;
using ScriptLoadContext = Tools.ModelExchanger.Plugins.Common.Script.AssemblyLoadContext;

namespace Tools.ModelExchanger.Plugins.Common.Tests;

public class ScriptTests
{
    private const string Shapes =
        "public abstract class Shape : System.IDisposable { public void Dispose() { } }\n" +
        "public class Square : Shape { }\n";

    [Fact]
    public async Task Compile_WithDefaults_LoadsTheConcreteClassOfTheScript()
    {
        using var temp = new TempFolder();
        var dll = Path.Combine(temp.Path, "cache", "shapes.dll");

        Assert.True(await CSharpScriptCompilerHelper.Compile(temp.File("shapes.cs", Shapes), assemblyFileName: dll));

        var context = new ScriptLoadContext(Path.GetDirectoryName(dll)!, temp.Path, dll, "test", true);
        var instance = await LoadHelper.InstantiateClassFromAssembly<IDisposable>(context.LoadFromPath(dll)!);
        Assert.Equal("Square", instance?.GetType().Name);
        context.Unload();
    }

    [Theory]
    [InlineData("public class Broken {", null)]
    [InlineData(null, null)]
    [InlineData(Shapes, "folder-is-a-file/shapes.dll")]
    public async Task Compile_FailsOnBadSourceOrUnsavedAssembly(string? source, string? dllName)
    {
        using var temp = new TempFolder();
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

        Assert.True(await CSharpScriptCompilerHelper.CompileMulti(sources, assemblyFileName: dll, pdbFileName: Path.ChangeExtension(dll, "pdb")));

        var context = new ScriptLoadContext(Path.GetDirectoryName(dll)!, temp.Path, dll, "test", true);
        dynamic a = Activator.CreateInstance(context.LoadFromPath(dll)!.GetType("A")!)!;
        Assert.Equal(42, (int)a.Value);
        context.Unload();
    }

    [Fact]
    public void MultiFileChecksum_IgnoresOrderAndSeesChanges()
    {
        using var temp = new TempFolder();
        var a = temp.File("a.cs", "class A { }");
        var b = temp.File("b.cs", "class B { }");
        var checksumFile = temp.File("ab.checksum");

        using (var written = new MultiFileChecksum(new[] { a, b }, checksumFile))
        {
            Assert.False(written.CheckSum());
            written.WriteChecksum();
        }

        using var check = new MultiFileChecksum(new[] { b, a }, checksumFile);
        Assert.True(check.CheckSum());
        File.AppendAllText(a, "// changed");
        Assert.False(check.CheckSum());
    }
}
