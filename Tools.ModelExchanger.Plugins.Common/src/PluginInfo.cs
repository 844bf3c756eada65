using System.Text.Json;
using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.Properties;

namespace Tools.ModelExchanger.Plugins.Common
{
    /// <summary>
    /// The details of a plugin as its JSON definition file gives them, with the roots of its tab
    /// and settings user interfaces.
    /// </summary>
    public class PluginInfo
    {
        public string Name { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Relative to the plugin's content folder.
        /// </summary>
        public string IconPath { get; set; } = string.Empty;

        public int Priority { get; set; }

        public SettingElement? UIRoot { get; set; }

        public SettingElement? SettingsRoot { get; set; }

        /// <summary>
        /// Reads a plugin definition file; property names are matched ignoring case. Returns null
        /// and logs the reason when the file is missing or is not a valid definition.
        /// </summary>
        public static PluginInfo? LoadPluginInfo(string jsonPath)
        {
            try
            {
                using var stream = File.OpenRead(jsonPath);
                return JsonSerializer.Deserialize<PluginInfo>(stream, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    ReadCommentHandling = JsonCommentHandling.Skip,
                    AllowTrailingCommas = true
                });
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                Log.Error(Resources.LoggerName, ex, $"Unable to read the plugin definition '{jsonPath}'.");
                return null;
            }
        }
    }
}
