/*
 * Checks PathProvider's folder layout in relative form (plugins/<name>/content, cache/<name>),
 * making a path relative, resolving the calling assembly's folder, and sorting bad paths into
 * PathValidationResults.
 */
using Tools.ModelExchanger.Plugins.Common.IO;
using Xunit;

namespace Tools.ModelExchanger.Plugins.Common.Tests;

public class PathProviderTests
{
    [Fact]
    public void RelativePaths_FollowThePluginFolderLayout()
    {
        Assert.Equal("plugins", PathProvider.GetPath(PathType.Plugins, true));
        Assert.Equal(Path.Combine("plugins", "my-plugin", "content", "scripts"), PathProvider.GetPath(PathType.Scripts, "my-plugin", true));
        Assert.Equal(Path.Combine("plugins", "my-plugin", "content"), PathProvider.GetContentPath("my-plugin", true));
        Assert.Equal(Path.Combine("cache", "my-plugin"), PathProvider.GetPath(PathType.Cache, "my-plugin", true));
        Assert.Equal(Path.Combine("plugins", "my-plugin", "temp"), PathProvider.GetCustomPluginPath("my-plugin", "temp", true));
        // The base prefix is removed and the forward slashes are kept.
        Assert.Equal("b/c.dll", PathProvider.MakeRelative("/a/b/c.dll", "/a/"));
        // The calling assembly's folder, taken from the exe folder.
        var calling = PathProvider.GetCallingAssemblyPath(true);
        // The calling path is URI-escaped, so it is unescaped before it is combined with the base
        // path and compared with the test assembly's folder.
        Assert.Equal(Path.GetDirectoryName(typeof(PathProviderTests).Assembly.Location),
            Path.GetFullPath(Path.Combine(PathProvider.GetBasePath(), Uri.UnescapeDataString(calling))));
        // A path type that needs the plugin name is refused without it.
        Assert.Throws<ArgumentException>(() => PathProvider.GetPath(PathType.Content, true));
    }

    /// <summary>
    /// PadRight adds x characters only when the combined path is shorter than length, so only the
    /// 300 case is lengthened. The empty name pads the temp path itself, the NUL character is
    /// invalid, and "missing" gives a well-formed path that does not exist.
    /// </summary>
    [Theory]
    [InlineData(300, "", PathValidationResults.PathTooLong)]
    [InlineData(10, "a\0b", PathValidationResults.InvalidCharacters)]
    [InlineData(10, "missing", PathValidationResults.DoesNotExist)]
    public void ValidatePath_NamesWhatIsWrong(int length, string name, PathValidationResults expected)
    {
        var path = Path.Combine(Path.GetTempPath(), name).PadRight(length, 'x');

        Assert.Equal(expected, PathProvider.ValidatePath(path));
    }
}
