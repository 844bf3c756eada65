using System.Windows;

namespace Tools.ModelExchanger.Plugins.Common
{
    /// <summary>
    /// A component that shows a page in the host's settings.
    /// </summary>
    public interface ISettingComponent
    {
        event EventHandler? SettingChanged;

        string Name { get; }

        string Tooltip { get; }

        UIElement? SettingRootElement { get; }

        bool IsDirty { get; }

        bool IsValid { get; }

        Task ShowSettingsGui();

        void SaveChanges();

        void DiscardChanges();
    }
}
