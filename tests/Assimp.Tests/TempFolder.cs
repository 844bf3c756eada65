using Assimp.ConfigParsing;
using Xunit;

namespace Assimp.Tests;

/// <summary>
/// A folder under the system temp path for the files a test writes; removed when disposed.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("assimp-tests-").FullName;

    public string Write(string relativePath, string text)
    {
        var fullPath = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath)!);
        File.WriteAllText(fullPath, text);
        return fullPath;
    }

    /// <summary>
    /// Writes config text and parses it into a new root entry.
    /// </summary>
    public Entry Parse(string text, string relativePath = "config.cpp")
    {
        var root = Entry.Create();
        Assert.True(ConfigParser.Parse(root, Write(relativePath, text)));
        return root;
    }

    public void Dispose() => Directory.Delete(Path, true);
}
