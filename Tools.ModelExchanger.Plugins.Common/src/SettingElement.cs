using System.Text.Json.Serialization;
using System.Windows;
using Tools.ModelExchanger.Plugins.Common.Extensions;

namespace Tools.ModelExchanger.Plugins.Common
{
    /// <summary>
    /// A node of a plugin's JSON user interface definition: the control type to create, its XAML
    /// properties, its child elements and the actions its events trigger.
    /// </summary>
    public class SettingElement
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// XAML type name of the control, for example "CheckBox".
        /// </summary>
        public string Type { get; set; } = string.Empty;

        public Parameters? Properties { get; set; }

        public List<SettingElement>? Elements { get; set; }

        /// <summary>
        /// Keyed by event name, for example "Click".
        /// </summary>
        public Dictionary<string, SettingEvent>? Events { get; set; }

        [JsonIgnore]
        public SettingElement? Parent { get; set; }

        [JsonIgnore]
        public PluginInfo? PluginDetails { get; set; }

        [JsonIgnore]
        public UIElement? Control { get; set; }

        /// <summary>
        /// Drops the built controls of this element and its children, so the next build creates
        /// them anew, and links every child to its parent and to the parent's plugin details.
        /// </summary>
        public void Refresh(SettingElement? parent)
        {
            if (parent != null)
            {
                Parent = parent;
                PluginDetails = parent.PluginDetails;
            }

            Control = null;
            if (Elements != null)
            {
                foreach (var child in Elements)
                {
                    child.Refresh(this);
                }
            }
        }
    }

    /// <summary>
    /// The actions one event of an element triggers.
    /// </summary>
    public class SettingEvent
    {
        public SettingActionCollection? Actions { get; set; }
    }

    /// <summary>
    /// Actions run in order; the event bus stops at the first one that fails.
    /// </summary>
    public class SettingActionCollection : List<SettingAction>
    {
    }

    /// <summary>
    /// A control action, named as it is registered on the event bus, with its parameters.
    /// </summary>
    public class SettingAction
    {
        public string Name { get; set; } = string.Empty;

        public Parameters? Properties { get; set; }
    }

    public static class SettingElementHelper
    {
        /// <summary>
        /// Returns the element with the given name: the root itself, one of its children, or with
        /// recursive set any descendant; null when none has that name.
        /// </summary>
        public static SettingElement? FindSettingElement(SettingElement root, string name, bool recursive)
        {
            if (root.Name == name)
            {
                return root;
            }

            if (root.Elements != null)
            {
                foreach (var child in root.Elements)
                {
                    var found = recursive ? FindSettingElement(child, name, true) : child.Name == name ? child : null;
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }
    }
}
