/*
 * Keeps the plugin's settings in a copy of the executable's configuration file, placed in the
 * folder PathProvider.GetConfigFilePath returns. LoadConfigurationFile creates that copy from the
 * executable's configuration on first use and then opens it. Every getter and setter reloads the
 * file, so no configuration object is kept between calls. Values are stored as strings in
 * appSettings: readers convert them with the type's TypeDescriptor converter, or return the
 * default when the key is absent, and writers store ToString output.
 */
using System.Configuration;
using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.IO;
using Tools.ModelExchanger.Plugins.Common.Properties;

namespace Tools.ModelExchanger.Plugins.Common
{
    /// <summary>
    /// Helper class for loading, saving and updating configuration
    /// </summary>
    public static class ConfigurationHelper
    {
        public static Configuration LoadConfigurationFile()
        {
            var config = ConfigurationManager.OpenExeConfiguration(PathProvider.GetExeFile(false));

            var configFilename = Path.GetFileName(config.FilePath) ?? "";
            var mappedConfigurationPath = Path.Combine(PathProvider.GetConfigFilePath(), configFilename);

            if (!File.Exists(mappedConfigurationPath))
            {
                // This runs only when the copy is missing; the full save mode copies every
                // section, so later loads start from the executable's own settings.
                config.SaveAs(mappedConfigurationPath, ConfigurationSaveMode.Full);
            }

            var configMapping = new ExeConfigurationFileMap() { ExeConfigFilename = mappedConfigurationPath };
            // Callers get the mapped copy, not the executable's file, so saves change only the
            // copy.
            return ConfigurationManager.OpenMappedExeConfiguration(configMapping, ConfigurationUserLevel.None);
        }

        public static void SaveConfigurationFile(Configuration config)
        {
            // this is to properly name the configuration section
            config.AppSettings.Settings.Remove("");
            config.Save(ConfigurationSaveMode.Modified);
        }

        public static T GetConfigurationValue<T>(string name, T defaultValue)
        {
            var config = LoadConfigurationFile();
            var settings = config.AppSettings.Settings;
            var value = settings[name];
            var returnValue = defaultValue;
            if (value != null)
            {
                var conv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                var newValue = conv.ConvertFrom(value.Value);
                // For T = int, a stored "42" converts to 42; a missing key returns defaultValue
                // unchanged.
                returnValue = newValue == null ? defaultValue : (T)newValue;
            }
            return returnValue;
        }

        public static string GetConfigurationValue(string name, string defaultValue)
        {
            var config = LoadConfigurationFile();
            var settings = config.AppSettings.Settings;
            var value = settings[name];
            if (value != null)
            {
                return value.Value;
            }
            return defaultValue;
        }

        public static void SetConfigurationValue<T>(string name, T value)
        {
            // A bool true is stored as "True", which the bool converter in GetConfigurationValue
            // reads back.
            var configValue = value.ToString();
            if (configValue != null)
            {
                AddUpdateAppSettings(name, configValue);
            }
        }

        private static void AddUpdateAppSettings(string key, string value)
        {
            // Only a ConfigurationErrorsException from loading, editing or saving is caught and
            // logged; in that case the value is not saved.
            try
            {
                var configFile = LoadConfigurationFile();
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
                SaveConfigurationFile(configFile);
            }
            catch (ConfigurationErrorsException ex)
            {
                Log.Error(Resources.LoggerName, ex, "Unable to save a configuration value " + key + " = " + value);
            }
        }
    }
}
