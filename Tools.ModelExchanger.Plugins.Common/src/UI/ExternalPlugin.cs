using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.IO;
using Tools.ModelExchanger.Plugins.Common.Properties;
using Tools.ModelExchanger.Plugins.Common.Version;
using Tools.ModelExchanger.Plugins.Common.Utils;
using Path = System.IO.Path;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using Panel = System.Windows.Controls.Panel;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;

namespace Tools.ModelExchanger.Plugins.Common.UI
{
    /// <summary>
    /// Wraps an IPlugin loaded from an assembly, building its tab and settings controls from the
    /// JSON UI definition that sits next to the assembly and rebuilding them when that file is
    /// written.
    /// </summary>
    public class ExternalPlugin : PluginTab, ISettingComponent, IDisposable
    {
        private int _runPercentage;
        private StatusCode _statusCode;

        public event EventHandler? SettingChanged;

        public PluginInfo PluginDetails { get; private set; } = new PluginInfo();

        public ExternalPlugin(IPlugin plugin, Assembly assembly)
        {
            Plugin = plugin;
            PluginAssembly = assembly;
        }

        public IEnumerable<Tuple<string, string>> ThirdParties => Plugin.ThirdParties;

        /// <summary>
        /// Shared across every naming pass and never reset, so generated names keep counting up and
        /// stay unique across rebuilds of both the tab and the settings hierarchies.
        /// </summary>
        private int _elementCount = 1;
        private readonly List<string> _nameList = new();

        private readonly FileSystemWatcher _fileWatcher = new();

        /// <summary>
        /// Reads plugin details from a file and populates the properties of the class instance.
        /// </summary>
        /// <returns>True if reading was successful, false otherwise.</returns>
        public bool Initialise()
        {
            // The UI definition file is resolved relative to the plugin assembly's own directory,
            // not the working directory.
            var dllPath = Path.GetDirectoryName(PathProvider.GetAssemblyPath(PluginAssembly));

            // Plugin is checked here because it is used below to resolve the JSON file name and to
            // receive the loaded name.
            if (dllPath == null || Plugin == null)
            {
                Log.Error(Name,
                    $"Unable to get dll path from assembly location: '{PathProvider.GetAssemblyPath(PluginAssembly)}'");
                return false;
            }

            var jsonPath = System.IO.Path.Combine(dllPath, Plugin.UIDefinitionFile);
            // The watcher is started only after a first successful load, so a missing or invalid
            // file leaves no watcher running.
            if (LoadJsonFile(jsonPath))
            {
                // Use this instead of a using block for the watcher, as the plugin code will only be necessary
                // when actually running, so as to not get into any unexpected race conditions or resource locking
                // behaviours when run by the MEX UI.
                _fileWatcher.Path = Path.GetDirectoryName(jsonPath) ?? string.Empty;
                _fileWatcher.Filter = Path.GetFileName(jsonPath);
                // Only writes to the one definition file trigger a reload; renames, deletes and
                // other files in the folder are ignored.
                _fileWatcher.NotifyFilter = NotifyFilters.LastWrite;
                _fileWatcher.Changed += JsonFileChanged;
                _fileWatcher.EnableRaisingEvents = true;
                return true;
            }

            return false;
        }

        private void JsonFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Raising is switched off while reloading so the several Changed events one save
                // can fire do not start overlapping reloads; the finally block always turns it
                // back on, even when the reload throws.
                _fileWatcher.EnableRaisingEvents = false;
                // A failed load leaves PluginDetails as it was, so the current tab keeps its
                // definition until a valid file is saved.
                if (LoadJsonFile(e.FullPath))
                {
                    if (PluginDetails.UIRoot != null)
                    {
                        // This property is not essential for loading the JSON file, and references to this class
                        // make deserialization more difficult, so we populate it after successfully reading
                        // the JSON file.
                        PluginDetails.UIRoot.PluginDetails = PluginDetails;
                        // Rebuild user interface if it's already loaded
                        PluginDetails.UIRoot?.Refresh(null);
                    }
                }
                else
                {
                    MEXHelper.ShowWarning("Failed to update the User Interface from the detected JSON file " +
                                          "changes" + Environment.NewLine + "Please see the " + Name +
                                          " Log File for further details", Name, false);
                }
            }
            finally
            {
                _fileWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Load a plugin definition file
        /// </summary>
        /// <param name="jsonPath"></param>
        /// <returns></returns>
        private bool LoadJsonFile(string jsonPath)
        {
            // A null result from the loader becomes an empty PluginInfo, so PluginDetails is never
            // null after a load.
            var pluginDetails = PluginInfo.LoadPluginInfo(jsonPath) ?? new PluginInfo();

            // A definition without a Name counts as a failed load; PluginDetails and the plugin's
            // Name and DisplayName are left as they were.
            if (!string.IsNullOrWhiteSpace(pluginDetails.Name))
            {
                PluginDetails = pluginDetails;
                Plugin.Name = PluginDetails.Name;
                // DisplayName falls back to Name when the file gives none.
                Plugin.DisplayName = !PluginDetails.DisplayName.IsNullOrWhiteSpace()
                    ? PluginDetails.DisplayName
                    : PluginDetails.Name;
            }
            else
            {
                return false;
            }

            return true;
        }


        [SuppressMessage("ReSharper", "RedundantBoolCompare")]
        public async override Task ShowGui()
        {
            // The tab is built only once; a later call finds the root control in place and does
            // nothing.
            if (PluginDetails.UIRoot?.Control == null)
            {
                if (PluginDetails.UIRoot != null)
                {
                    Plugin?.OnBeforeUserInterfaceBuilt(PluginDetails.UIRoot);
                    // The before and after hooks bracket the build, so the plugin can adjust the
                    // element tree first and wire up the built controls afterwards.
                    await BuildUserInterface(PluginDetails.UIRoot).ConfigureAwait(false);
                    Plugin?.OnAfterUserInterfaceBuilt(PluginDetails.UIRoot);
                }
            }
        }

        [SuppressMessage("ReSharper", "RedundantBoolCompare")]
        public async Task ShowSettingsGui()
        {

            if (PluginDetails?.SettingsRoot != null)
            {
                if (PluginDetails.SettingsRoot.Control == null)
                {
                    // Unlike the tab build, this continuation stays on the captured context, so
                    // UpdateSettings runs back on the calling thread.
                    await BuildUserInterface(PluginDetails.SettingsRoot).ConfigureAwait(true);
                    Plugin?.UpdateSettings(PluginDetails.SettingsRoot);
                }
            }
        }

        public IPlugin Plugin { get; }
        public Assembly PluginAssembly { get; }
        public string Version => VersionHelper.GetVersion(PluginAssembly);

        public override int Priority
        {
            get { return PluginDetails.Priority; }
        }

        public override string DisplayName
        {
            get
            {
                if (!PluginDetails.DisplayName.IsNullOrWhiteSpace())
                {
                    return PluginDetails.DisplayName;
                }

                return PluginDetails.Name;
            }
        }

        public override string Name
        {
            get { return PluginDetails.Name; }
        }

        string ISettingComponent.Tooltip
        {
            get { return PluginDetails.Name; }
        }

        string ISettingComponent.Name
        {
            get { return PluginDetails.Name; }
        }

        public override string Description
        {
            get { return PluginDetails.Description; }
        }

        public override string PluginIconPath
        {
            get
            {
                return Path.Combine(PathProvider.GetContentPath(PluginDirectory), PluginDetails.IconPath);
            }
        }

        public string PluginDirectory =>
            System.IO.Path.GetDirectoryName(PathProvider.GetAssemblyPath(PluginAssembly)) ?? "";

        public override Panel? RootElement => (Panel?)PluginDetails.UIRoot?.Control;
        public override StatusCode Status => _statusCode;

        /// <summary>
        /// Every derived Is* flag is raised along with Status, because bindings to those flags
        /// would otherwise not refresh when only the status code changes.
        /// </summary>
        public void SetStatus(StatusCode status)
        {
            _statusCode = status;
            NotifyPropertyChanged(nameof(Status));
            NotifyPropertyChanged(nameof(IsRunning));
            NotifyPropertyChanged(nameof(IsFailed));
            NotifyPropertyChanged(nameof(IsCompletedOK));
            NotifyPropertyChanged(nameof(IsCompletedWarnings));
        }

        public int RunPercentage
        {
            get { return _runPercentage; }

            set
            {
                // Notifies only on a real change, so repeated progress reports with the same value
                // cause no binding updates.
                if (_runPercentage != value)
                {
                    _runPercentage = value;
                    NotifyPropertyChanged(nameof(RunPercentage));
                }
            }
        }

        public UIElement? SettingRootElement => PluginDetails.SettingsRoot?.Control;
        public bool IsDirty { get; }
        public bool IsValid { get; }

        /// <summary>
        /// Populate the UI based on the nodes defined in the config file.
        /// </summary>
        /// <param name="element"></param>
        public async Task<bool> BuildUserInterface(SettingElement element)
        {
            var status = false;

            if (element != null)
            {
                UpdateIconLocation(element);

                if (PluginDetails.UIRoot != null)
                {
                    if (!NameElementHierarchy(PluginDetails.UIRoot, true))
                    {
                        return status;
                    }
                }

                if (PluginDetails.SettingsRoot != null)
                {
                    if (!NameElementHierarchy(PluginDetails.SettingsRoot, true))
                    {
                        return status;
                    }
                }

                status = await BuildControlHierarchy(element).ConfigureAwait(false);
                NotifyPropertyChanged(nameof(RootElement));
                NotifyPropertyChanged(nameof(SettingRootElement));

                // Handlers are attached only at the two roots. Passing true for handledEventsToo
                // still delivers clicks and text changes that a child control has already marked
                // handled.
                if (element == PluginDetails.UIRoot || element == PluginDetails.SettingsRoot)
                {
                    element.Control?.AddHandler(Button.ClickEvent, new RoutedEventHandler(Button_Clicked), true);
                    element.Control?.AddHandler(TextBox.TextChangedEvent, new RoutedEventHandler(TextBox_TextChanged),
                        true);
                }
            }

            return status;
        }

        /// <summary>
        /// Looks the control's name up in both trees and raises the event once for each tree that
        /// holds it, which depends on names being unique across both.
        /// </summary>
        private void RaiseEvent(Control control, string eventName)
        {
            if (control.Name != null)
            {
                var setting = PluginDetails.UIRoot != null
                    ? SettingElementHelper.FindSettingElement(PluginDetails.UIRoot, control.Name, true)
                    : null;
                if (setting != null)
                {
                    EventBus.Instance.EventRaised(setting, eventName);
                }

                setting = PluginDetails.SettingsRoot != null
                    ? SettingElementHelper.FindSettingElement(PluginDetails.SettingsRoot, control.Name, true)
                    : null;
                if (setting != null)
                {
                    EventBus.Instance.EventRaised(setting, eventName);
                }
            }
        }

        private void TextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            if (e.Source is Control control)
            {
                RaiseEvent(control, nameof(TextBox.TextChanged));
            }
        }

        private void Button_Clicked(object sender, RoutedEventArgs e)
        {
            if (e.Source is Control control)
            {
                RaiseEvent(control, nameof(Button.Click));
            }
        }

        /// <summary>
        /// Finds nodes with icons to display and converts any non-absolute addresses 
        /// to plugin based relative address.
        /// </summary>
        /// <param name="parent"></param>
        private void UpdateIconLocation(SettingElement parent)
        {
            if (parent.Properties != null && parent.Properties.ContainsKey("IconSource"))
            {
                var iconSource = parent.Properties["IconSource"];

                if (!FileHelper.IsFullPath(iconSource))
                {
                    parent.Properties["IconSource"] =
                        Path.Combine(PathProvider.GetContentPath(PluginDirectory), iconSource);
                }
            }

            if (parent.Elements != null)
            {
                foreach (var child in parent.Elements)
                {
                    UpdateIconLocation(child);
                }
            }
        }

        /// <summary>
        /// auto-names any unnames elements in the hierarchy starting at parent taking into account duplicates.
        /// tries to generate clean unique names by prefixing with parent name.
        /// </summary>
        /// <param name="parent">The element to name rooting the hierarchy of elements</param>
        /// <param name="isRoot">Reset the list of names if true</param>
        private bool NameElementHierarchy(SettingElement parent, bool isRoot = false)
        {
            // A root call clears the list at entry and again at exit, so uniqueness is checked
            // within one hierarchy per call and no names are left over afterwards.
            if (isRoot)
            {
                _nameList.Clear();
            }

            if (string.IsNullOrEmpty(parent.Name))
            {
                // Whitespace is stripped from the plugin name, so "My Plugin" gives names like
                // "MyPlugin_UnnamedElement_1".
                var namePrefix = Regex.Replace(Name, @"\s+", "", RegexOptions.CultureInvariant);
                parent.Name = $"{namePrefix}_UnnamedElement_{_elementCount.ToString(CultureInfo.InvariantCulture)}";
                _elementCount++;
            }

            // A duplicate stops the walk at once and fails the whole build; elements named before
            // it keep their names.
            if (_nameList.Contains(parent.Name))
            {
                Log.Error(Resources.LoggerName, $"Duplicate Name '{parent.Name}' found in plugin {Name}");
                return false;
            }

            _nameList.Add(parent.Name);

            if (parent.Elements != null)
            {
                // Give the child element a reference to it's parent
                foreach (var child in parent.Elements)
                {
                    child.Parent = parent;
                    if (!NameElementHierarchy(child))
                    {
                        return false;
                    }
                }
            }

            if (isRoot)
            {
                _nameList.Clear();
            }

            return true;
        }

        /// <summary>
        /// Clears all content and recursively creates all controls.  If any controls are dependent on others it's
        /// likely they won't be populated properly.
        /// </summary>
        /// <param name="parent">The element controls are created from</param>
        private async Task<bool> BuildControlHierarchy(SettingElement parent)
        {
            parent.PluginDetails = PluginDetails;

            // Retries every 15 ms with no upper limit until AddControls succeeds, so a control
            // that keeps failing holds this build open indefinitely.
            while (!await AddControls(parent))
            {
                // UI thread not ready yet, wait a while to see if things get better
                Log.Debug(Resources.LoggerName, Resources.WaitingForUI);
                await Task.Delay(TimeSpan.FromMilliseconds(15));
            }

            // subscribe to events for dependency resolution
            EventBus.Instance.SubscribeEvents(parent);

            if (parent.Elements != null)
            {
                // Give the child element a reference to it's parent
                foreach (var child in parent.Elements)
                {
                    child.Parent = parent;
                    if (!await BuildControlHierarchy(child))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Instantiate an object based on the typename the element holds in its properties.  Then add the control to its parent along with any children
        /// to its parent.  Elements without Controls or unresolvable controls are ignored.
        /// </summary>
        /// <param name="element">All controls and properties to be created describe this element.</param>
        private async Task<bool> AddControls(SettingElement element)
        {
            if (element.Control == null)
            {
                // Dispatcher.Invoke returns the Task from the async lambda and awaits it here, so
                // the control is created on the UI thread before the children are handled.
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    await ControlFinder.GetControlInstance(element);
                });
            }

            if (element.Elements != null)
            {
                switch (element.Control)
                {
                    case Panel panel:
                        // Existing children are cleared first, so a rebuild replaces the panel's
                        // contents rather than adding to them.
                        Application.Current.Dispatcher.Invoke(() => { panel.Children.Clear(); });
                        try
                        {
                            foreach (var child in element.Elements)
                            {
                                await ControlFinder.GetControlInstance(child);
                                Application.Current.Dispatcher.Invoke(() => { if (child.Control != null) panel.Children.Add(child.Control); });
                            }
                        }
                        catch (InvalidOperationException e)
                        {
                            Log.Error(Resources.LoggerName, $"{e.Message}.");
                            return false;
                        }

                        break;

                    case IMexContainer container:
                        Application.Current.Dispatcher.Invoke(() => { container.RemoveChildElements(); });
                        try
                        {
                            foreach (var child in element.Elements)
                            {
                                await ControlFinder.GetControlInstance(child);

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    if (child.Control != null)
                                    {
                                        container.AddChildElement(child.Control);
                                        // Children of a container get their own handlers, without
                                        // handledEventsToo, presumably because a container may not
                                        // pass the event up to the root.
                                        child.Control?.AddHandler(Button.ClickEvent, new RoutedEventHandler(Button_Clicked));
                                        child.Control?.AddHandler(TextBox.TextChangedEvent, new RoutedEventHandler(TextBox_TextChanged));
                                    }
                                });
                            }
                        }
                        catch (InvalidOperationException e)
                        {
                            Log.Error(Resources.LoggerName, $"{e.Message}.");
                            return false;
                        }

                        break;

                    case ContentControl contentControl:
                        // Content Controls can only have one child
                        if (element.Elements.Count == 1)
                        {
                            var child = element.Elements.First();
                            await ControlFinder.GetControlInstance(child);
                            Application.Current.Dispatcher.Invoke(() => { contentControl.Content = child.Control; });
                        }
                        else
                        {
                            Log.Warn(Resources.LoggerName,
                                $"{element.Name} is a ContentControl but has more than one child element. Plugin {Name}.");
                        }

                        break;

                    default:
                        Log.Warn(Resources.LoggerName,
                            $"{element.Name} has child elements but is not a Panel, a ContentControl or a Mex Container. Plugin {Name}.");
                        break;
                }
            }
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _fileWatcher.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize to take this object off the finalization queue and prevent finalization code for this object from executing a second time.'
            GC.SuppressFinalize(this);
        }

        public void SaveChanges()
        {
        }

        public void DiscardChanges()
        {
        }

        private void OnSettingChanged(object? sender, EventArgs e)
        {
            if (SettingChanged != null)
            {
                SettingChanged?.Invoke(sender, e);
            }
        }
    }
}
