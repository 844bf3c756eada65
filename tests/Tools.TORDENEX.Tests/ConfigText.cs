using Assimp;
using Assimp.ConfigParsing;
using Xunit;

namespace Tools.TORDENEX.Tests;

/// <summary>
/// Config text read and written through Assimp and the native config parser stand-in, in a temp
/// folder removed when disposed.
/// </summary>
public sealed class ConfigText : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("tordenex-tests-").FullName;

    public Entry Parse(string text)
    {
        var path = Path.Combine(_folder, "config.cpp");
        File.WriteAllText(path, text);
        var root = Entry.Create();
        Assert.True(ConfigParser.Parse(root, path));
        return root;
    }

    public string Save(Entry root)
    {
        var path = Path.Combine(_folder, "patch.cpp");
        Assert.True(ConfigParser.Save(root, path));
        return File.ReadAllText(path);
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
