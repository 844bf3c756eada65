using Xunit;

// The event bus and the shared command line options are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tools.ModelExchanger.Plugins.Common.Tests;

/// <summary>
/// A temporary folder removed when the test ends.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("mex-tests-").FullName;

    public string File(string name, string? text = null)
    {
        var path = System.IO.Path.Combine(Path, name);
        if (text != null)
        {
            System.IO.File.WriteAllText(path, text);
        }
        return path;
    }

    public void Dispose() => Directory.Delete(Path, true);
}
