namespace Tools.ModelExchanger.Plugins.Common
{
    /// <summary>
    /// Implemented by a plugin assembly's entry class; the host wraps it in an ExternalPlugin tab.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Set from the plugin's JSON definition when it is loaded.
        /// </summary>
        string Name { get; set; }

        string DisplayName { get; set; }

        /// <summary>
        /// File name of the JSON definition, relative to the plugin assembly's folder.
        /// </summary>
        string UIDefinitionFile { get; }

        /// <summary>
        /// Third-party components the plugin uses, as name and licence pairs.
        /// </summary>
        IEnumerable<Tuple<string, string>> ThirdParties { get; }

        void OnBeforeUserInterfaceBuilt(SettingElement root);

        void OnAfterUserInterfaceBuilt(SettingElement root);

        /// <summary>
        /// Called once the settings controls have been built, so the plugin can fill them in.
        /// </summary>
        void UpdateSettings(SettingElement settingsRoot);
    }
}
