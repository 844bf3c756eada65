/*
 * Exposes four application settings as static properties that read and write configuration values
 * through ConfigurationHelper, keyed by enum member names. Each getter reads the configuration
 * again on every call, passing its private field as the default. InitaliseAppSettings runs every
 * read and hands the result straight to the matching setter.
 */
using Tools.ModelExchanger.Plugins.Common.IO;

namespace Tools.ModelExchanger.Plugins.Common
{
  using Tools.Logging;
  using System.IO;

  public static class GlobalSettingsManager
  {
    /// <summary>
    /// These fields are only passed as defaults to the configuration reads; nothing assigns them,
    /// so they keep these starting values.
    /// </summary>
    private static bool _alwaysOnTop = false;
    private static bool _exportAsAscii = false;
    private static bool _iterativeFileNames = true;
    /// <summary>
    /// Computed once, when the class is first used.
    /// </summary>
    private static string _loggingDirectory = PathProvider.GetLogsPath(false);

    /// <summary>
    /// The enum defining the string name of the app.config property
    /// </summary>
    private enum SettingTypes
    {
      AlwaysOnTop,
      ExportAsAscii,
      IterativeFileNames,
      LoggingDirectory
    }

    /// <summary>
    /// Each key is the enum member's ToString, so SettingTypes.AlwaysOnTop reads "AlwaysOnTop". For
    /// LoggingDirectory the value read equals the current value, so its setter does nothing here.
    /// </summary>
    public static void InitaliseAppSettings()
    {
      AlwaysOnTop = ConfigurationHelper.GetConfigurationValue(SettingTypes.AlwaysOnTop.ToString(), _alwaysOnTop);
      ExportAsAscii = ConfigurationHelper.GetConfigurationValue(SettingTypes.ExportAsAscii.ToString(), _exportAsAscii);
      IterativeFileNames = ConfigurationHelper.GetConfigurationValue(SettingTypes.IterativeFileNames.ToString(), _iterativeFileNames);
      LoggingDirectory = ConfigurationHelper.GetConfigurationValue(SettingTypes.LoggingDirectory.ToString(), _loggingDirectory);
    }

    public static bool AlwaysOnTop
    {
      get => ConfigurationHelper.GetConfigurationValue(SettingTypes.AlwaysOnTop.ToString(), _alwaysOnTop);
      set => ConfigurationHelper.SetConfigurationValue(SettingTypes.AlwaysOnTop.ToString(), value);
    }

    public static bool ExportAsAscii
    {
      get => ConfigurationHelper.GetConfigurationValue(SettingTypes.ExportAsAscii.ToString(), _exportAsAscii);
      set => ConfigurationHelper.SetConfigurationValue(SettingTypes.ExportAsAscii.ToString(), value);
    }

    public static bool IterativeFileNames
    {
      get => ConfigurationHelper.GetConfigurationValue(SettingTypes.IterativeFileNames.ToString(), _iterativeFileNames);
      set => ConfigurationHelper.SetConfigurationValue(SettingTypes.IterativeFileNames.ToString(), value);
    }

    public static string LoggingDirectory
    {
      get => ConfigurationHelper.GetConfigurationValue(SettingTypes.LoggingDirectory.ToString(), _loggingDirectory);
      set
      {
        // Setting the same path is ignored. A new path shuts logging down, restarts it there at
        // Info level, creates the folder if it is missing, and only then stores the path.
        if (value != LoggingDirectory)
        {
          Log.Shutdown();
          Log.Initialise(value, NLog.LogLevel.Info);
          if (!Directory.Exists(value))
          {
            Directory.CreateDirectory(value);
          }
          ConfigurationHelper.SetConfigurationValue(SettingTypes.LoggingDirectory.ToString(), value);
        }
      }
    }
  }
}
