using System.Windows;
using System.Windows.Markup;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Tools.Logging;
using System.Windows.Threading;
using System;
using System.ComponentModel;

namespace Tools.ModelExchanger.Plugins.Common.IO
{
    /// <summary>
    /// Builds WPF controls from plugin SettingElements by writing a one-element XAML string and
    /// parsing it.
    /// </summary>
    internal static class ControlFinder
    {
        /// <summary>
        /// Namespace mappings shared by every parse. The null check in GetControlInstance is not
        /// synchronized, so two callers at the same time may each create one.
        /// </summary>
        private static ParserContext? _context;

        public static async Task GetControlInstance(SettingElement element)
        {
            // Only need to make context once, and store for re-use
            if (_context is null)
            {
                _context = new ParserContext();

                // Must create XmlnsDictionary with all of the namespaces in XmlnsDefinitionAttribute. 
                _context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                // The "mex" and "svgc" prefixes are what plugin XAML types and property values can
                // use. Removing one breaks every plugin control that refers to it.
                _context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                _context.XmlnsDictionary.Add("mex", "clr-namespace:Tools.ModelExchanger;assembly=ModelExchanger");
                _context.XmlnsDictionary.Add("svgc", "clr-namespace:SharpVectors.Converters;assembly=SharpVectors.Converters.Wpf");

                // WPF DockingManager only "supports" relative paths, so we need to provide
                // a BaseUri at this point to get that to work.
                _context.BaseUri = new Uri("pack://application:,,,/ModelExchanger;component/mainwindow.xaml");
            }

            // Values are wrapped in single quotes without escaping, so a value that contains an
            // apostrophe produces invalid XAML and gets the error TextBlock instead.
            var properties = new StringBuilder();
            if (element.Properties != null)
            {
                // Build set of "properties" to apply to the element
                foreach (KeyValuePair<string, string> prop in element.Properties)
                {
                    // Values passed in by plugins are expected to be of the correct
                    // XAML type, so the parser can convert to the right thing. This
                    // means it can also take in things like Style="{StaticResource XXX}".
                    properties.Append(string.Format(CultureInfo.InvariantCulture, "{0}='{1}' ", prop.Key, prop.Value));
                }
            }
            if (!string.IsNullOrEmpty(element.Name))
            {
                properties.Append(string.Format(CultureInfo.InvariantCulture, "Name='{0}' ", element.Name));
            }
            // element.Type becomes the tag name, for example "<CheckBox Name='x' />".
            string xaml = string.Format(CultureInfo.InvariantCulture, "<{0} {1} />", element.Type, properties.ToString());
            try
            {
                element.Control = await CreateElement(xaml);
            }
            catch (XamlParseException ex)
            {
                Log.Error(Properties.Resources.LoggerName, ex, $"Unable to create {element.Type} Element belonging to {element.PluginDetails?.Name} (Name = {element.Name})");

                // Create an element indicating an error occurred parsing the plugin's UI elements
                xaml = string.Format(CultureInfo.InvariantCulture, "<TextBlock Text='Invalid Control: {0}' />", element.Type);
                // The fallback is parsed synchronously. A type name containing a quote would make
                // this parse throw as well.
                element.Control = (UIElement)XamlReader.Parse(xaml, _context);
            }
        }


        /// <summary>
        /// Each load has its own semaphore, starting at 0, and blocks until its own LoadCompleted
        /// handler calls Release, so another load's completion never ends this wait.
        /// </summary>
        private static async Task<UIElement> CreateElement(string xamlString)
        {
            XamlReader reader = new();
            SemaphoreSlim signal = new(0, 1);

            // If the load never raises LoadCompleted, the wait below never returns.
            reader.LoadCompleted += (sender, e) => AsyncXamlComplete(signal);
            using MemoryStream stream = new();

            using StreamWriter writer = new(stream);
            writer.Write(xamlString);
            writer.Flush();
            // The stream must be rewound to the start, or the reader sees no content.
            stream.Position = 0;

            // use dispatcher to be sure it runs within the STATE of the UI.
            return await Application.Current.Dispatcher.Invoke(async () =>
            {
                // LoadAsync returns the root element right away, before its content has finished
                // loading; the await below waits for that.
                UIElement? element = reader.LoadAsync(stream, _context) as UIElement;

                // Wait for this XamlReader to finish.
                await signal.WaitAsync();
                return element;
            });
        }

        /// <summary>
        /// Adds the one count to the semaphore of the load that completed.
        /// </summary>
        private static void AsyncXamlComplete(SemaphoreSlim signal)
        {
            signal.Release();
        }
    }
}
