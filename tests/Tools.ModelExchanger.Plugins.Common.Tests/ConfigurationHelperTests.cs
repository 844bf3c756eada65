/*
 * Round-trips typed values through ConfigurationHelper, which keeps them in a file named after the
 * running executable plus ".config", in PathProvider's config folder. Setting the same key twice
 * keeps the later value, and reading a key that was never set returns the default the caller
 * passes.
 */
using Tools.ModelExchanger.Plugins.Common.IO;
using Xunit;

namespace Tools.ModelExchanger.Plugins.Common.Tests;

public class ConfigurationHelperTests
{
    [Fact]
    public void Values_AreSavedAndReadBack()
    {
        // The settings live in the shared application data folder; what the test adds there goes.
        var folder = PathProvider.GetConfigFilePath();
        var mapped = Path.Combine(folder, Path.GetFileName(PathProvider.GetExeFile()) + ".config");
        // Records what existed before the test, so that the cleanup removes only what the test
        // created.
        var (folderExisted, existed) = (Directory.Exists(folder), File.Exists(mapped));
        try
        {
            ConfigurationHelper.SetConfigurationValue("TestIterations", 7);
            ConfigurationHelper.SetConfigurationValue("TestIterations", 8);
            ConfigurationHelper.SetConfigurationValue("TestName", "model");

            // The second Set wrote 8 over the 7, so 8 is read back.
            Assert.Equal(8, ConfigurationHelper.GetConfigurationValue("TestIterations", 0));
            Assert.Equal("model", ConfigurationHelper.GetConfigurationValue("TestName", "none"));
            Assert.True(File.Exists(mapped));
            // A missing key gives the default.
            Assert.True(ConfigurationHelper.GetConfigurationValue("TestMissing", true));
        }
        finally
        {
            // Deletes the whole folder only if the test made it; otherwise it deletes only the
            // config file, and only if that file was new.
            if (!folderExisted)
            {
                Directory.Delete(folder, true);
            }
            else if (!existed)
            {
                File.Delete(mapped);
            }
        }
    }
}
