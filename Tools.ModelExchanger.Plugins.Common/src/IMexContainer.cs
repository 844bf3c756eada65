using System.Windows;

namespace Tools.ModelExchanger.Plugins.Common
{
    /// <summary>
    /// A host control that holds the controls of child elements without being a Panel.
    /// </summary>
    public interface IMexContainer
    {
        void RemoveChildElements();

        void AddChildElement(UIElement element);
    }
}
