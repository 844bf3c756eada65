/*
 * Runs a WPF window that reads a config cache through the native ConfigParser bindings, shows its
 * classes as a tree, lets the user edit variables and add classes, and writes the edits as a
 * config patch folder that FileBank can pack. OnContentRendered reads settings and bookmarks and
 * reloads the last file. FillRootClass builds the master ConfigHierarchy on a pool thread, and
 * ApplyFilter publishes filtered clones as VisibleConfigHierarchy. Selecting a class fills the
 * grid from its base chain. Edits go to PendingChanges per class path and to
 * ExtendedChangedVariables, which carry them into inheriting classes.
 */
using Assimp;
using Assimp.ConfigParsing;
using HtmlAgilityPack;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using Color = System.Drawing.Color;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataGridCellEditEndingEventArgs = System.Windows.Controls.DataGridCellEditEndingEventArgs;
using DataGridRow = System.Windows.Controls.DataGridRow;
using DragDropEffects = System.Windows.DragDropEffects;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MessageBox = System.Windows.MessageBox;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;
using varType = Assimp.ConfigParser.Type;
using Tools.TORDENEX.Helpers;
using Tools.ModelExchanger.Plugins.Common;
using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.IO;
using Tools.ModelExchanger.Plugins.Common.Registry;

namespace Tools.TORDENEX;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window, INotifyPropertyChanged
{
    #region Dependency Properties

    /// <summary>
    /// Details of the parameter chosen in the class grid, set by UpdateRowFromDocs once a manual
    /// lookup finishes. Until a value is set, every window shares the single ParameterDetails
    /// instance held in the metadata as the default.
    /// </summary>
    public ParameterDetails ParameterInfo
    {
        get => (ParameterDetails)GetValue(ParameterInfoProperty);
        set => SetValue(ParameterInfoProperty, value);
    }

    public static readonly DependencyProperty ParameterInfoProperty =
        DependencyProperty.RegisterAttached("ParameterInfo", typeof(ParameterDetails), typeof(MainWindow),
            new FrameworkPropertyMetadata(new ParameterDetails(), OnParameterInfoChanged));

    /// <summary>
    /// Every change callback in this window passes the registered property name to
    /// OnPropertyChanged, so bindings that listen through INotifyPropertyChanged also see changes
    /// to dependency properties.
    /// </summary>
    private static void OnParameterInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    /// <summary>
    /// Starts false in the metadata. The constructor turns it on, and the two breadcrumb buttons
    /// switch it.
    /// </summary>
    public bool BreadCrumbsEnabled
    {
        get => (bool)GetValue(BreadCrumbsEnabledProperty);
        set => SetValue(BreadCrumbsEnabledProperty, value);
    }

    public static readonly DependencyProperty BreadCrumbsEnabledProperty =
        DependencyProperty.Register("BreadCrumbsEnabled", typeof(bool), typeof(MainWindow),
            new FrameworkPropertyMetadata(false, OnBreadCrumbsEnabledChanged));

    private static void OnBreadCrumbsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raised by the SelectedFile and BatchImportFile setters before their PropertyChanged
    /// notifications.
    /// </summary>
    public event EventHandler ValueChanged;

    public void OnPropertyChanged(string property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    #endregion

    #region Collections

    /// <summary>
    /// Rows of the class last loaded by PopulateClassData. Each load swaps in a new collection and
    /// stores it on the selected item and on its master item, so this field and those items share
    /// one instance.
    /// </summary>
    private ObservableCollection<ClassEditorRow> ClassData { get; set; } = new();
    /// <summary>
    /// Inheritance chain of the last loaded class, shared with the items in the same way as
    /// ClassData.
    /// </summary>
    private ObservableCollection<InheritanceItem> InheritanceData { get; set; } = new();

    /// <summary>
    /// One entry per edited variable and class path. PopulateClassData replays each entry into any
    /// class whose inheritance list contains that path. updatedClasses lists the classes where it
    /// was applied, so RevertChangedVariable can undo it there.
    /// </summary>
    private ObservableCollection<ExtendedChangedVariable> ExtendedChangedVariables { get; set; } = new();
    /// <summary>
    /// The master tree. Index 0 is the root item for the cache file, and most lookups by path start
    /// from it. The tree view shows clones, which are held in VisibleConfigHierarchy.
    /// </summary>
    private ObservableCollection<ConfigTreeViewItem> ConfigHierarchy { get; set; } = new();
    public ConcurrentBag<PendingChange> AllConfigChanges = new();

    /// <summary>
    /// Maps a lowercased class name to every manual page that documents it. The manual thread fills
    /// it while row lookups read it, so both sides lock on it.
    /// </summary>
    private Dictionary<string, List<string>> ClassManuals { get; set; } = new();
    /// <summary>
    /// Bookmark paths with spaces removed, such as configFile&gt;&gt;CfgA. They are read before the
    /// cache loads and matched against the tree once it is built.
    /// </summary>
    private List<string> BookmarkPaths { get; set; } = new();
    /// <summary>
    /// Class names read from AllowedClasses.csv. When the list holds names, the unfiltered tree
    /// keeps only those direct children of the root.
    /// </summary>
    public List<string> CfgClassesList = new();
    /// <summary>
    /// Serialized by SaveSettings. The folder property setters keep it in step with the addon and
    /// installation folders.
    /// </summary>
    private ApplicationSettings appSettings = new();

    #endregion

    #region Cancellation

    /// <summary>
    /// Each source is cancelled and replaced whenever its operation starts again, so only the
    /// newest run of that kind writes its result to the window.
    /// </summary>
    private CancellationTokenSource GetParameterInfoCancellation = new();
    private CancellationTokenSource GetClassDataCancellation = new();
    private CancellationTokenSource FilteringCancellation = new();
    private CancellationTokenSource HistoryNavigationCancellation = new();

    #endregion

    // Following two static variables are used for keeping track of browsing history

    public static ListQueueHybrid<string> BrowsingHistory { get; set; } = new(30);

    /// <summary>
    /// Position of the shown class in BrowsingHistory, where -1 means the history is empty. The
    /// index is static like the history, so every window shares it. The history is created with
    /// room for 30 paths.
    /// </summary>
    public static int HistoryIndex = -1;

    /// <summary>
    /// When true, a selection first drops the history entries after HistoryIndex and is then
    /// recorded. HistoryBack and HistoryForward clear the flag while they select a class, so their
    /// own selection keeps the forward entries.
    /// </summary>
    private bool RemoveHistory;

    public static readonly DependencyProperty FilterProperty =
        DependencyProperty.Register("Filter", typeof(string), typeof(MainWindow));

    /// <summary>
    /// Dialog filter string made of description|pattern pairs. IsAllowableFile uses only the
    /// odd-indexed parts, so this value yields the single pattern *.cache.
    /// </summary>
    public string Filter = "All Cache|*.cache";
    private string _selectedFile;
    private string _batchImportFile = "";

    /// <summary>
    /// The tool's base path followed by a folder name from resources.
    /// IsDefaultAddonLocationModified compares against the same expression.
    /// </summary>
    private string _defaultAddonLocation = PathProvider.GetBasePath(false) + Tools.TORDENEX.Properties.Resources.DefaultAddonLocation;
    private string _vbsInstallationDirectory = string.Empty;

    /// <summary>
    /// The first installation folder from the registry, lowercased, or empty when it equals the
    /// common folder named in resources. BuildPBO treats an empty folder as the tool's base path.
    /// </summary>
    private string DefaultVBSInstallationDirectory =
        RegistryHelper.GetVBSInstallDirectoriesFromRegistry().First().Value.ToLower() ==
        Tools.TORDENEX.Properties.Resources.DefaultCommonVBSInstallDir
            ? ""
            : RegistryHelper.GetVBSInstallDirectoriesFromRegistry().First().Value.ToLower();

    public bool PremiumTORDENEX = false;

    /// <summary>
    /// Lowercased drive value from the registry. GetFileBankPath uses it as the start of two
    /// FileBank locations.
    /// </summary>
    private static string DataDrivePrefix { get; set; } =
        RegistryHelper.GetVBSDriveLettersFromRegistry().First().Value.ToLower();


    public MainWindow()
    {
        // Set before InitializeComponent, so bindings created while the markup loads already
        // resolve against this window.
        DataContext = this;
        InitializeComponent();
        DataDrivePrefix = RegistryHelper.GetVBSDriveLettersFromRegistry().First().Value.ToLower();
        // Starts from the registry default. ReadSettings later replaces it when a saved value
        // exists.
        VBSInstallationDirectory = DefaultVBSInstallationDirectory;
        BreadCrumbsEnabled = true;
        // Setup Icon paths
        PenPath = @"content//icons//pen.svg";
        PenLinePath = @"content//icons//pen-line.svg";
    }

    #region Init data

    /// <summary>
    /// Registered under the name ConfigTreeItems, so its change callback reports that name, not
    /// VisibleConfigHierarchy. It holds the filtered clones of ConfigHierarchy that ApplyFilter
    /// builds.
    /// </summary>
    public static readonly DependencyProperty VisibleConfigHierarchyProperty =
        DependencyProperty.Register("ConfigTreeItems", typeof(ObservableCollectionEx<ConfigTreeViewItem>),
            typeof(MainWindow),
            new FrameworkPropertyMetadata(new ObservableCollectionEx<ConfigTreeViewItem>(),
                VisibleConfigHierarchyChanged));

    public ObservableCollectionEx<ConfigTreeViewItem> VisibleConfigHierarchy
    {
        get => (ObservableCollectionEx<ConfigTreeViewItem>)GetValue(VisibleConfigHierarchyProperty);
        set => SetValue(VisibleConfigHierarchyProperty, value);
    }

    private static void VisibleConfigHierarchyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    public static readonly DependencyProperty PendingChangesProperty =
        DependencyProperty.Register("PendingChanges", typeof(ObservableCollection<PendingChange>), typeof(MainWindow),
            new FrameworkPropertyMetadata(new ObservableCollection<PendingChange>(), OnPendingChangesChanged));

    /// <summary>
    /// One PendingChange per class path, each holding its ChangedVariables. SaveAsConfigPatch turns
    /// every entry into patch content, and the trash and Delete actions remove entries.
    /// </summary>
    public ObservableCollection<PendingChange> PendingChanges
    {
        get => (ObservableCollection<PendingChange>)GetValue(PendingChangesProperty);
        set => SetValue(PendingChangesProperty, value);
    }

    private static void OnPendingChangesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    public static readonly DependencyProperty BookmarkedClassesProperty =
        DependencyProperty.Register("BookmarkedClasses", typeof(ObservableCollection<ClassBookmark>), typeof(MainWindow),
            new FrameworkPropertyMetadata(new ObservableCollection<ClassBookmark>(), OnBookmarkedClassesChanged));

    /// <summary>
    /// Bookmarks shown in the list. X_Button_Click writes them to Bookmarks.xml in isolated
    /// storage.
    /// </summary>
    public ObservableCollection<ClassBookmark> BookmarkedClasses
    {
        get => (ObservableCollection<ClassBookmark>)GetValue(BookmarkedClassesProperty);
        set => SetValue(BookmarkedClassesProperty, value);
    }

    private static void OnBookmarkedClassesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    public static readonly DependencyProperty ConfigBreadCrumbsProperty =
        DependencyProperty.Register("ConfigBreadCrumbs", typeof(ObservableCollection<BreadCrumb>), typeof(MainWindow),
            new FrameworkPropertyMetadata(new ObservableCollection<BreadCrumb>(), OnConfigBreadCrumbsChanged));

    /// <summary>
    /// Breadcrumbs of the selected class, root first, rebuilt on each tree selection.
    /// </summary>
    public ObservableCollection<BreadCrumb> ConfigBreadCrumbs
    {
        get => (ObservableCollection<BreadCrumb>)GetValue(ConfigBreadCrumbsProperty);
        set => SetValue(ConfigBreadCrumbsProperty, value);
    }

    private static void OnConfigBreadCrumbsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    public static readonly DependencyProperty SearchTextProp = DependencyProperty.Register("SearchText",
        typeof(string), typeof(MainWindow), new FrameworkPropertyMetadata("", OnSearchTextChanged));

    public string SearchText
    {
        get => (string)GetValue(SearchTextProp);
        set => SetValue(SearchTextProp, value);
    }

    private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    public static readonly DependencyProperty DataGridFilterTextProp = DependencyProperty.Register("DataGridFilterText",
        typeof(string), typeof(MainWindow), new FrameworkPropertyMetadata("", OnDataGridFilterTextChanged));

    /// <summary>
    /// Text that SetDataRowVisibility matches against row names, when Enter is pressed and after a
    /// class is loaded.
    /// </summary>
    public string DataGridFilterText
    {
        get => (string)GetValue(DataGridFilterTextProp);
        set => SetValue(DataGridFilterTextProp, value);
    }

    private static void OnDataGridFilterTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    private void NavigateBackCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // The command raises the button's Click event, so keyboard navigation and the button both
        // run HistoryBack_Click.
        HistoryBackwards.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    private void NavigateForwardCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        HistoryForwards.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    #endregion

    #region Paths

    /// <summary>
    /// True when a file is chosen and it exists in its folder under one of the Filter patterns.
    /// </summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(SelectedFile) && IsAllowableFile(SelectedFile);

    public string SelectedFile
    {
        get => _selectedFile;
        set
        {
            _selectedFile = value;
            ValueChanged?.Invoke(this, new EventArgs());
            OnPropertyChanged("SelectedFile");
            OnPropertyChanged("SelectedFileName");
            OnPropertyChanged("IsFileSelected");
        }
    }

    public string BatchImportFile
    {
        get => _batchImportFile;
        set
        {
            _batchImportFile = value;
            ValueChanged?.Invoke(this, new EventArgs());
            OnPropertyChanged("BatchImportFile");
        }
    }

    public bool IsFileSelected => !string.IsNullOrEmpty(_selectedFile);

    /// <summary>
    /// Fixed name of the root item and first segment of every class path, as in configFile &gt;&gt;
    /// CfgA &gt;&gt; B. The patch and lookup code drop this first segment.
    /// </summary>
    public string SelectedFileName => "configFile";

    public string DefaultAddonLocation
    {
        get => _defaultAddonLocation;
        set
        {
            if (_defaultAddonLocation != value)
            {
                _defaultAddonLocation = value;
                // SaveSettings writes appSettings, so every way of setting the folder is kept.
                appSettings.DefaultAddonLocation = value;
                OnPropertyChanged("DefaultAddonLocation");
                OnPropertyChanged("IsDefaultAddonLocationModified");
            }
        }
    }

    /// <summary>
    /// True once the folder differs from the default built when the window starts.
    /// </summary>
    public bool IsDefaultAddonLocationModified =>
        DefaultAddonLocation != PathProvider.GetBasePath(false) + Tools.TORDENEX.Properties.Resources.DefaultAddonLocation;

    public static readonly DependencyProperty ClassPathTextProperty =
        DependencyProperty.Register("ClassPathText", typeof(string), typeof(MainWindow),
            new FrameworkPropertyMetadata("", OnClassPathTextChanged));

    public string ClassPathText
    {
        get => (string)GetValue(ClassPathTextProperty);
        set => SetValue(ClassPathTextProperty, value);
    }

    private static void OnClassPathTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    public static readonly DependencyProperty PenPathProperty =
        DependencyProperty.Register("PenPath", typeof(string), typeof(MainWindow),
            new FrameworkPropertyMetadata("", OnPenPathChanged));

    public string PenPath
    {
        get => (string)GetValue(PenPathProperty);
        set => SetValue(PenPathProperty, value);
    }

    public static readonly DependencyProperty PenLinePathProperty =
        DependencyProperty.Register("PenLinePath", typeof(string), typeof(MainWindow),
            new FrameworkPropertyMetadata("", OnPenPathChanged));

    public string PenLinePath
    {
        get => (string)GetValue(PenLinePathProperty);
        set => SetValue(PenLinePathProperty, value);
    }

    private static void OnPenPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainWindow control) control.OnPropertyChanged(e.Property.Name);
    }

    public string VBSInstallationDirectory
    {
        get => _vbsInstallationDirectory;
        set
        {
            if (_vbsInstallationDirectory != value)
            {
                _vbsInstallationDirectory = value;
                // Kept in appSettings so the next SaveSettings writes it.
                appSettings.VBSInstallationDirectory = value;
                OnPropertyChanged("VBSInstallationDirectory");
                OnPropertyChanged("IsVBSInstallationDirectoryModified");
            }
        }
    }

    public bool IsVBSInstallationDirectoryModified => VBSInstallationDirectory != DefaultVBSInstallationDirectory;

    /// <summary>
    /// Going back needs an entry before the current one, so index 0 disables the button.
    /// </summary>
    public bool BackwardsEnabled => HistoryIndex >= 1;

    /// <summary>
    /// False when the index is on the last entry. In an empty history both sides are -1, so it is
    /// false there too.
    /// </summary>
    public bool ForwardsEnabled => !(HistoryIndex == BrowsingHistory.Count - 1);

    /// <summary>
    /// Lists the files that match each pattern in the file's own folder and looks for the exact
    /// path among them, so a path written in a different form from the listed one fails. Argument
    /// and path-length errors while listing count as not allowed.
    /// </summary>
    private bool IsAllowableFile(string fileName)
    {
        try
        {
            var parentDirectory = Path.GetDirectoryName(fileName);
            var filters = Filter.Split('|').Where((i, ind) => ind % 2 == 1);
            return Directory.Exists(parentDirectory) && filters
                .SelectMany(filter => Directory.GetFiles(parentDirectory, filter, SearchOption.TopDirectoryOnly))
                .Contains(fileName);
        }
        catch (ArgumentException)
        {
            return false;
        }
        catch (PathTooLongException)
        {
            return false;
        }
    }

    #endregion

    #region Configuration tree view

    /// <summary>
    /// Set once OnMouseDown has created the export window.
    /// </summary>
    public bool batchWindowLoaded = false;
    private BatchFilterWindow bWindow;

    #endregion

    #region Messages

    public void LoggingFunction(string message)
    {
        // Receives messages from the native parser through the delegate registered in
        // InitializeDefaultConfigTreeView.
        Log.Info("Config Patch Builder", message);
    }

    private void TORDENEXDialog_Loaded(object sender, RoutedEventArgs e)
    {
        var item = sender as TORDENEXDialog;
        if (item != null)
        {
            // Restores this window first, so the placement below uses its normal-state bounds.
            // Each new dialog is offset by WindowCount times 25 pixels, so open dialogs cascade
            // down and to the right from the centre.
            WindowState = WindowState.Normal;
            item.Top = Top + Height / 2 - 100 + TORDENEXDialog.WindowCount * 25;
            item.Left = Left + Width / 2 - item.Width / 2 + TORDENEXDialog.WindowCount * 25;
        }
    }

    private void VariableWindow_Loaded(object sender, RoutedEventArgs e)
    {
        var item = sender as VariableWindow;
        if (item != null)
        {
            // Same cascade as the message dialog, shifted by the count of open VariableWindows.
            WindowState = WindowState.Normal;
            item.Top = Top + Height / 2 - 100 + VariableWindow.WindowCount * 25;
            item.Left = Left + Width / 2 - item.Width / 2 + VariableWindow.WindowCount * 25;
        }
    }

    private void EditingWindow_Loaded(object sender, RoutedEventArgs e)
    {
        var item = sender as EditingWindow;
        if (item != null)
        {
            // Placed 200 pixels above the centre instead of 100, then cascaded in the same way.
            WindowState = WindowState.Normal;
            item.Top = Top + Height / 2 - 200 + EditingWindow.WindowCount * 25;
            item.Left = Left + Width / 2 - item.Width / 2 + EditingWindow.WindowCount * 25;
        }
    }

    private void BatchFilterWindow_Loaded(object sender, RoutedEventArgs e)
    {
        var item = sender as BatchFilterWindow;
        if (item != null)
        {
            // There is a single export window, so a fixed 25 pixel offset replaces the cascade,
            // and this window's state is left unchanged.
            item.Top = Top + Height / 2 - 100 + 25;
            item.Left = Left + Width / 2 - item.Width / 2 + 25;
        }
    }

    public bool ShowMessage(bool isWarning, string title, string detail)
    {
        var msg = new TORDENEXDialog(this, isWarning, title, detail);
        msg.Loaded += TORDENEXDialog_Loaded;
        var result = msg.ShowDialog();
        // A dialog closed without a result counts as confirmed. Only an explicit false returns
        // false.
        return !result.HasValue || result.GetValueOrDefault();
    }

    internal int ShowQuestion(bool isWarning, string title, string detail, string question,
        string buttonsText = "No,Yes", int primaryIndex = 0, int cancelIndex = 0)
    {
        var msg = new TORDENEXDialog(this, isWarning, title, detail, question, buttonsText, primaryIndex, cancelIndex);
        msg.Loaded += TORDENEXDialog_Loaded;
        msg.ShowDialog();
        // Returns the index of the pressed button in the comma list. Callers compare it with
        // DialogResult.OK, whose value is 1, so the second button, such as Open Patch Folder,
        // means yes.
        return msg.AnswerButtonIndex;
    }

    #endregion

    #region Internal Config File Handlers

    private void InitializeDefaultConfigTreeView()
    {
        // The native parser keeps a raw function pointer to this delegate. GCHandle.Alloc keeps
        // the delegate reachable so it is not collected while native code can still call it, and
        // the handle is kept for the life of the process.
        var logfun = LoggingFunction;
        var callBackFun = new ConfigParser.LoggingFunctionPointer(logfun);
        if (callBackFun != null)
        {
            GCHandle.Alloc(callBackFun);
            ConfigParser.OverrideDefaultLogger(Marshal.GetFunctionPointerForDelegate(callBackFun));
        }

        // Manual parsing may block on file or network reads, so it runs on its own thread.
        // ClassManuals is locked while that thread fills it.
        var t = new Thread(() => { ParseManuals(); });
        t.Start();
    }

    /// <summary>
    /// Turns one native entry into a grid row tagged with a level. A name already in classData is
    /// skipped, and GetClassData reads a class before its bases, so the nearest definition wins.
    /// Float, Double, Int and Int64 all become number. Entry types not handled here, such as nested
    /// classes, add no row.
    /// </summary>
    private void AddClassVariable(Entry variablePointer, int level, ObservableCollection<ClassEditorRow> classData)
    {
        var nameString = variablePointer.GetName();
        if (classData.Any(x => x.Name == nameString)) return;
        var valueString = string.Empty;
        varType type = variablePointer.GetEntryType();
        switch (type)
        {
            case varType.Text:
                valueString = ConfigParser.IntPtrToString(variablePointer.GetTextValue());
                if (nameString != null && valueString != null)
                    classData.Add(new ClassEditorRow
                    {
                        Name = nameString,
                        Value = valueString,
                        Type = "string",
                        Level = level.ToString(),
                        OriginalLevel = level.ToString(),
                        OriginalValue = valueString
                    });
                break;
            case varType.Float:
                // Numbers are written with the invariant culture, so the text reads the same on
                // every locale and passes the invariant check in TryParsingNewValue.
                valueString = variablePointer.GetFloatValue().ToString(CultureInfo.InvariantCulture);
                if (nameString != null && valueString != null)
                    classData.Add(new ClassEditorRow
                    {
                        Name = nameString,
                        Value = valueString,
                        Type = "number",
                        Level = level.ToString(),
                        OriginalLevel = level.ToString(),
                        OriginalValue = valueString
                    });
                break;
            case varType.Double:
                valueString = variablePointer.GetDoubleValue().ToString(CultureInfo.InvariantCulture);
                if (nameString != null && valueString != null)
                    classData.Add(new ClassEditorRow
                    {
                        Name = nameString,
                        Value = valueString,
                        Type = "number",
                        Level = level.ToString(),
                        OriginalLevel = level.ToString(),
                        OriginalValue = valueString
                    });
                break;
            case varType.Int:
                valueString = variablePointer.GetIntValue().ToString(CultureInfo.InvariantCulture);
                if (nameString != null && valueString != null)
                    classData.Add(new ClassEditorRow
                    {
                        Name = nameString,
                        Value = valueString,
                        Type = "number",
                        Level = level.ToString(),
                        OriginalLevel = level.ToString(),
                        OriginalValue = valueString
                    });
                break;
            case varType.Int64:
                valueString = variablePointer.GetInt64Value().ToString(CultureInfo.InvariantCulture);
                if (nameString != null && valueString != null)
                    classData.Add(new ClassEditorRow
                    {
                        Name = nameString,
                        Value = valueString,
                        Type = "number",
                        Level = level.ToString(),
                        OriginalLevel = level.ToString(),
                        OriginalValue = valueString
                    });
                break;
            case varType.Array:
                var arrayTypes = new List<varType>();
                // Fills arrayTypes with each item's type as a side effect. The items are joined
                // inside braces, so items 1 and 2 give {1,2}.
                var arrayItems = ConfigParser.ParseArrayWithItemTypes(variablePointer, arrayTypes);
                valueString = "{" + string.Join(",", arrayItems) + "}";
                if (nameString != null && valueString != null)
                    classData.Add(new ClassEditorRow
                    {
                        Name = nameString,
                        Value = valueString,
                        Type = "array",
                        ArrayTypes = arrayTypes,
                        Level = level.ToString(),
                        OriginalLevel = level.ToString(),
                        OriginalValue = valueString
                    });
                break;
            case varType.Bool:
                // bool.ToString gives True or False, which bool.TryParse accepts back when the
                // value is edited.
                valueString = variablePointer.GetBooleanValue().ToString(CultureInfo.InvariantCulture);
                if (nameString != null && valueString != null)
                    classData.Add(new ClassEditorRow
                    {
                        Name = nameString,
                        Value = valueString,
                        Type = "boolean",
                        Level = level.ToString(),
                        OriginalLevel = level.ToString(),
                        OriginalValue = valueString
                    });
                break;
        }
    }

    private void ReadLevelClassData(Entry entryPointer, int level, ObservableCollection<ClassEditorRow> classData)
    {
        // Only class entries have children to read; any other entry adds nothing. Each direct
        // entry becomes a row at the same level.
        if (entryPointer.IsClass())
        {
            var variables = entryPointer.GetEntryCount();
            for (uint j = 0; j < variables; ++j)
            {
                var variablePointer = entryPointer.GetEntry(j);
                AddClassVariable(variablePointer, level, classData);
            }
        }
    }

    #endregion

    #region InheritanceBox

    /// <summary>
    /// Levels are numbers held as text and are sorted by their value, so level 10 follows level 2.
    /// A row reverted to an empty OriginalLevel sorts as level 0.
    /// </summary>
    private static int LevelValue(ClassEditorRow row)
    {
        return int.TryParse(row.Level, out var level) ? level : 0;
    }

    private void AddRootAsInheritanceItem(ObservableCollection<InheritanceItem> inheritanceData)
    {
        // Its path selects the root again, as every other item's path selects its class.
        var inheritanceItem = new InheritanceItem { Name = "0: " + SelectedFileName, Path = SelectedFileName };
        inheritanceData.Add(inheritanceItem);
    }

    private void AddInheritanceItem(Entry classPointer, int level, ObservableCollection<InheritanceItem> inheritanceData)
    {
        // An entry with no name is read as the root of the file.
        var configPath = classPointer.GetName() ?? "";
        if (configPath == "")
        {
            AddRootAsInheritanceItem(inheritanceData);
            return;
        }

        // The path segments come from the entry's parent chain. The item name pairs level and
        // class, as in 2: CfgB, and the path starts with the root name.
        var cfgClassPaths = StringHelper.CreateClassesList(classPointer, configPath);
        var inheritanceItem = new InheritanceItem
        {
            Name = level.ToString() + ": " + configPath,
            Path = SelectedFileName + " >> " + StringHelper.CreateClassPath(cfgClassPaths)
        };
        inheritanceData.Add(inheritanceItem);
    }
    #endregion

    #region ClassEditor

    /// <summary>
    /// Carries an edit recorded on one class into classItem when classItem inherits from the edited
    /// path. If classItem has its own pending change for the same variable, that change wins and
    /// the update stops. Each class the edit is applied to is added to ecv.updatedClasses, so a
    /// revert can find it.
    /// </summary>
    private void UpdateChangedVariableInHierarchy(ConfigTreeViewItem classItem, ConfigTreeViewItem masterClassItem,
        ExtendedChangedVariable ecv)
    {
        if (classItem.InheritanceItems.SingleOrDefault(x => x.Path == ecv.classPath) != null)
        {
            var alreadyChanged =
                PendingChanges.SingleOrDefault(x => x.Path == classItem.Path);

            if (alreadyChanged != null)
            {
                if (alreadyChanged.ChangedVariables.Any(x => x.Name == ecv.variableName))
                    return;
            }

            var inheritanceItem = classItem.InheritanceItems.Single(x => x.Path == ecv.classPath);
            // Reads the level from the prefix of the inheritance name, so 2: CfgB gives 2.
            var inheritanceLevel = int.Parse(inheritanceItem.Name.Substring(0, inheritanceItem.Name.IndexOf(':')));
            var variableToEdit = classItem.ClassVariables.SingleOrDefault(x => x.Name == ecv.variableName);
            if (variableToEdit != null)
            {
                // A value from the edited ancestor or from further up takes the edited value and
                // the ancestor's level; a value set by a nearer class keeps its own.
                if (LevelValue(variableToEdit) >= inheritanceLevel)
                {
                    variableToEdit.Value = ecv.variableValue;
                    variableToEdit.Edited = true;
                    variableToEdit.Level = inheritanceLevel.ToString();
                    // Rows are re-sorted by numeric level, with edited rows after unedited ones
                    // within a level, and the new collection is shown in the grid.
                    classItem.ClassVariables = new ObservableCollection<ClassEditorRow>(classItem.ClassVariables
                        .OrderBy(LevelValue).ThenBy(x => x.Edited));

                    ClassEditor.ItemsSource = classItem.ClassVariables;
                }
            }
            else
            {
                // A variable the class lacks is added at the ancestor's level.
                classItem.ClassVariables.Add(new ClassEditorRow
                    { Name = ecv.variableName, Value = ecv.variableValue, Edited = true, Level = inheritanceLevel.ToString() });
                classItem.ClassVariables = new ObservableCollection<ClassEditorRow>(classItem.ClassVariables
                    .OrderBy(LevelValue).ThenBy(x => x.Edited));

                ClassEditor.ItemsSource = classItem.ClassVariables;
            }

            ecv.updatedClasses.Add(classItem);
        }
    }

    /// <summary>
    /// Used for a class that has no native entry. It copies the level-0 rows of an ancestor item
    /// into classData at the given level. An edited row contributes its original value, and the
    /// edit comes back through ExtendedChangedVariables.
    /// </summary>
    private void CopyClassData(ConfigTreeViewItem ctvi, int level, ObservableCollection<ClassEditorRow> classData)
    {
        foreach (var classEditorRow in ctvi.ClassVariables)
        {
            if (classEditorRow.Level == "0")
            {
                var copyExisting = new ClassEditorRow();
                copyExisting.Name = classEditorRow.Name;
                copyExisting.Value = classEditorRow.Edited ? classEditorRow.OriginalValue : classEditorRow.Value;
                copyExisting.Level = level.ToString();
                copyExisting.Type = classEditorRow.Type;
                classData.Add(copyExisting);
            }
        }
    }

    /// <summary>
    /// Collects the rows of a class and of all its bases on a pool thread, counting levels from 0
    /// for the class itself. A native class reads itself and then follows FindBase. An added class
    /// with a native base starts at that base. An added class based on another added class copies
    /// rows from those items until it reaches one with a native base. A native class with two bases
    /// gives rows at levels 0, 1 and 2.
    /// </summary>
    private async Task<ObservableCollection<ClassEditorRow>> GetClassData(ConfigTreeViewItem classItem)
    {
        var classData = new ObservableCollection<ClassEditorRow>();
        var level = 0;
        Entry configPointer = Entry.Zero;
        Entry basePointer = Entry.Zero;
        await Task.Run(delegate
        {
            if (classItem.configPointer != IntPtr.Zero)
            {
                configPointer = classItem.configPointer;
                basePointer = configPointer.FindBase();
                ReadLevelClassData(configPointer, level, classData);
            }
            else if (classItem.baseConfigPointer != IntPtr.Zero)
            {
                basePointer = classItem.baseConfigPointer;
            }
            else // base class does not exist yet - we need to grab data from ancestors to emulate base
            {
                while (classItem.baseConfigPointer == IntPtr.Zero && classItem.BasePath != null)
                {
                    // BasePath is split into segments without spaces or quotes before the lookup
                    // from the root.
                    var baseStrings = classItem.BasePath.Replace(" ", "").Replace("\"", "").Split(">>");
                    var topMostClass = ConfigHierarchy[0];
                    var found = true;
                    ConfigItemHelper.IsIncluded(ConfigHierarchy[0], baseStrings, 1, ref found, ref topMostClass);
                    // The lookup leaves topMostClass on the deepest match. The chain goes on only
                    // when that match is the base's last segment, ignoring case.
                    if (string.Equals(baseStrings.Last(), topMostClass.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        CopyClassData(topMostClass, level, classData);
                        classItem = topMostClass;
                        level++;
                    }
                    else
                    {
                        break;
                    }
                }

                basePointer = classItem.baseConfigPointer;
            }

            // Each base is read at the next level, and the walk ends at a zero entry.
            while (basePointer != Entry.Zero)
            {
                ReadLevelClassData(basePointer, ++level, classData);
                basePointer = basePointer.FindBase();
            }
        });

        return classData;
    }

    /// <summary>
    /// Builds the inheritance list in the same order and with the same levels as GetClassData, one
    /// item per class in the chain, so the numbers in the names match the row levels.
    /// </summary>
    private async Task<ObservableCollection<InheritanceItem>> GetInheritanceData(ConfigTreeViewItem classItem)
    {
        var inheritanceData = new ObservableCollection<InheritanceItem>();
        var level = 0;
        Entry configPointer = Entry.Zero;
        Entry basePointer = Entry.Zero;
        await Task.Run(delegate
        {
            if (classItem.configPointer != IntPtr.Zero)
            {
                configPointer = classItem.configPointer;
                basePointer = configPointer.FindBase();
                AddInheritanceItem(configPointer, level, inheritanceData);
            }
            else if (classItem.baseConfigPointer != IntPtr.Zero)
            {
                basePointer = classItem.baseConfigPointer;

                // The class's own path is split into segments to build the path of its list item.
                var classPaths = classItem.Path.Replace("\"", "").Split(">>");
                inheritanceData.Add(new InheritanceItem
                    { Name = level.ToString() + ": " + classItem.Name, Path = StringHelper.CreateClassPath(classPaths) });
            }
            else
            {
                while (classItem.baseConfigPointer == IntPtr.Zero && classItem.BasePath != null)
                {
                    var baseStrings = classItem.BasePath.Replace(" ", "").Replace("\"", "").Split(">>");
                    var topMostClass = ConfigHierarchy[0];
                    var found = true;
                    ConfigItemHelper.IsIncluded(ConfigHierarchy[0], baseStrings, 1, ref found, ref topMostClass);
                    // A base that does not resolve ends the chain at the last item found.
                    if (!found)
                        break;

                    inheritanceData.Add(new InheritanceItem
                    {
                        Name = level.ToString() + ": " + classItem.Name, Path = StringHelper.CreateClassPath(baseStrings)
                    });
                    classItem = topMostClass;
                    level++;
                }

                basePointer = classItem.baseConfigPointer;
            }

            while (basePointer != Entry.Zero)
            {
                AddInheritanceItem(basePointer, ++level, inheritanceData);
                basePointer = basePointer.FindBase();
            }
        });

        return inheritanceData;
    }


    private async void PopulateClassData(ConfigTreeViewItem classItem)
    {
        // This cancels the previous population. The new token is checked before loading starts
        // and again once the rows are read, so a superseded load leaves the grid to the newer one.
        GetClassDataCancellation.Cancel();
        GetClassDataCancellation = new CancellationTokenSource();
        var cancelToken = GetClassDataCancellation.Token;
        // The selected item can be a clone from the visible tree, so its master item in
        // ConfigHierarchy is found by path. Loaded rows are stored on both, so later visits reuse
        // them.
        var masterCTVI = ConfigHierarchy[0];
        var found = true;
        ConfigItemHelper.IsIncluded(ConfigHierarchy[0], classItem.Path.Replace(" ", "").Split(">>"), 1, ref found,
            ref masterCTVI);
        // Rows are loaded once per class. An item that already has rows is shown from its stored
        // collections.
        if (classItem.ClassVariables.Count == 0)
        {
            try
            {
                cancelToken.ThrowIfCancellationRequested();
                ClassData = new ObservableCollection<ClassEditorRow>();
                InheritanceData = new ObservableCollection<InheritanceItem>();
                ClassData = await GetClassData(classItem);
                InheritanceData = await GetInheritanceData(classItem);
                cancelToken.ThrowIfCancellationRequested();
                ClassEditor.ItemsSource = ClassData;
                classItem.ClassVariables = ClassData;
                masterCTVI.ClassVariables = ClassData;
                InheritanceBox.ItemsSource = InheritanceData;
                classItem.InheritanceItems = InheritanceData;
                masterCTVI.InheritanceItems = InheritanceData;
            }
            catch (OperationCanceledException e)
            {
                return;
            }
        }
        else
        {
            ClassEditor.ItemsSource = classItem.ClassVariables;
            InheritanceBox.ItemsSource = classItem.InheritanceItems;
        }

        // Edits made in other classes are replayed here, so inherited values show their edited
        // state.
        foreach (var extendedChangedVariable in ExtendedChangedVariables)
        {
            UpdateChangedVariableInHierarchy(classItem, masterCTVI, extendedChangedVariable);
        }

        // Set visibility of rows based on changed variables
        SetDataRowVisibility();
    }
    #endregion

    #region TreeView

    private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    /// <summary>
    /// Handles a selection in the class tree: it rebuilds the breadcrumbs, loads the class and
    /// records it in the browsing history.
    /// </summary>
    private void ConfigTreeViewControl_SelectedItemChanged(object sender, RoutedEventArgs e)
    {
        var tvi = e.OriginalSource as TreeViewItem;
        if (tvi is { Header: ConfigTreeViewItem item } && sender is ConfigTreeView)
        {
            // Create initial breadcrumb of the selected class
            var breadCrumbsList = new ObservableCollection<BreadCrumb>
            {
                new()
                {
                    ShowChevron = Visibility.Collapsed, ShowRoot = Visibility.Collapsed, 
                    Text = item.Name, Path = item.Path
                }
            };
            var currentClass = item;

            // Discover ancestors up the hierarchy for breadcrumbs
            while (currentClass.Parent is { } parent)
            {
                breadCrumbsList.Add(new BreadCrumb
                    { ShowChevron = Visibility.Visible, ShowRoot = Visibility.Collapsed, Text = parent.Name, Path = parent.Path });
                currentClass = parent;
            }

            // The list runs from the selected class up to the root, so its last crumb is the root
            // and gets the root marker. Reversing the list puts the root first.
            breadCrumbsList.Last().ShowRoot = Visibility.Visible;
            ConfigBreadCrumbs = new ObservableCollection<BreadCrumb>(breadCrumbsList.Reverse());
            PopulateClassData(item);
            // A selection made by HistoryBack or HistoryForward leaves the list as it is:
            // RemoveHistory is false, and either the index is before the end or the path equals
            // the last entry, which UpdateBrowsingHistory skips. With history A, B, C at index 1
            // after going back, choosing D drops C and gives A, B, D.
            if (RemoveHistory) BrowsingHistory.RemoveAfterIndex(HistoryIndex);

            if (HistoryIndex == BrowsingHistory.Count - 1) UpdateBrowsingHistory(item.Path);

            if (item.Path != null) ClassPathText = item.Path;
        }
    }
    #endregion

    #region Load and Save

    /// <summary>
    /// Reads the single JSON line that SaveSettings writes, without a JSON parser. The outer braces
    /// and every quote are removed, the text is split into pairs at each comma, and each pair is
    /// split at its first colon. {"LastFileOpened":"C:\a.cache"} yields LastFileOpened and
    /// C:\a.cache, with the drive colon kept in the value. A null line, as from a file holding only
    /// the header, changes nothing.
    /// </summary>
    private void ParseSettings(string settings)
    {
        if (settings != null)
        {
            settings = settings.Substring(1, settings.Length - 2).Replace("\"", "");
            var split = settings.Split(',');
            var keyValPair = new Dictionary<string, string>();
            foreach (var keyVal in split)
                keyValPair.TryAdd(keyVal.Substring(0, keyVal.IndexOf(":")), keyVal.Substring(keyVal.IndexOf(":") + 1));

            var lastFile = "";
            if (keyValPair.TryGetValue("LastFileOpened", out lastFile)) appSettings.LastFileOpened = lastFile;
            var defaultAddon = "";
            if (keyValPair.TryGetValue("DefaultAddonLocation", out defaultAddon))
            {
                appSettings.DefaultAddonLocation = defaultAddon;
                // An empty saved folder falls back to the current default.
                if (defaultAddon == "")
                    appSettings.DefaultAddonLocation = DefaultAddonLocation;
            }

            var vbsInstall = "";
            if (keyValPair.TryGetValue("VBSInstallationDirectory", out vbsInstall))
            {
                appSettings.VBSInstallationDirectory = vbsInstall;
            }
        }
    }

    private void ReadSettings()
    {
        // The file holds a header line and then the settings line. The folder setters also store
        // changed values in appSettings. Without a saved file, appSettings takes the current
        // defaults, so the first save writes them.
        var f = IsolatedStorageFile.GetUserStoreForApplication();
        if (f != null && f.FileExists(@"TORDENEX/Settings.txt"))
            using (var reader = new StreamReader(
                       f.OpenFile(@"TORDENEX/Settings.txt", FileMode.Open, FileAccess.Read),
                       Encoding.ASCII
                   ))
            {
                // The first line is the "TORDENEX Settings" header written by SaveSettings.
                reader.ReadLine();
                var result = reader.ReadLine();
                ParseSettings(result);
                SelectedFile = appSettings.LastFileOpened;
                DefaultAddonLocation = appSettings.DefaultAddonLocation;
                VBSInstallationDirectory = appSettings.VBSInstallationDirectory;
            }
        else
        {
            appSettings.DefaultAddonLocation = DefaultAddonLocation;
            appSettings.VBSInstallationDirectory = VBSInstallationDirectory;
        }
    }

    private void SaveSettings()
    {
        // CreateFile replaces any earlier file, and the StreamWriter closes the stream it wraps.
        // Regex.Unescape turns JSON escapes back into plain characters, so a path is written with
        // single backslashes, which is the raw text ParseSettings expects.
        var f = IsolatedStorageFile.GetUserStoreForApplication();
        f.CreateDirectory(@"TORDENEX");
        var fs = f.CreateFile(@"TORDENEX/Settings.txt");
        var jsonSettings = Regex.Unescape(JsonConvert.SerializeObject(appSettings));
        using (var sw = new StreamWriter(fs))
        {
            sw.WriteLine("TORDENEX Settings");
            sw.WriteLine(jsonSettings);
        }
    }

    private void X_Button_Click(object sender, RoutedEventArgs e)
    {
        // Save bookmarks to be loaded after next time the app is opened
        var xmlSerializer = new XmlSerializer(typeof(ObservableCollection<ClassBookmark>));
        // Bookmarks and settings are written before Close, so closing through this button keeps
        // them for the next start.
        var f = IsolatedStorageFile.GetUserStoreForApplication();
        f.CreateDirectory(@"TORDENEX");
        using (var fs = f.CreateFile(@"TORDENEX/Bookmarks.xml"))
            xmlSerializer.Serialize(fs, BookmarkedClasses);

        SaveSettings();
        Close();
    }

    private ConfigTreeViewItem FillConfigTreeView(Entry config)
    {
        // The root item points at the whole file and is its own master. Adding it at index 0 of
        // ConfigHierarchy makes it the start of every lookup by path.
        var ConfigFile = new ConfigTreeViewItem
        {
            Name = SelectedFileName, configPointer = config, rootConfigPointer = config, Path = SelectedFileName,
            IsExpanded = true
        };
        ConfigFile.MasterCTVI = ConfigFile;
        ConfigHierarchy.Add(ConfigFile);
        return ConfigFile;
    }

    private void FillRootClass()
    {
        // A cache that fails to read leaves ConfigHierarchy empty, as ClearData left it.
        var pParamFile = Entry.Create();
        if (!pParamFile.ReadCacheFile(SelectedFile))
        {
            ShowMessage(true, Tools.TORDENEX.Properties.Resources.AppName, Tools.TORDENEX.Properties.Resources.CouldNotLoadConfig);
            return;
        }

        Cursor = Cursors.Wait;

        var ConfigFile = FillConfigTreeView(pParamFile);
        // The child tree is built on a pool thread. The continuation switches back to the
        // dispatcher to publish the tree through a pass-all filter, restore bookmarks, reset the
        // cursor and enable batch import, all of which need the finished tree.
        Task.Run(delegate { ConfigFile.Items = CreateTree(pParamFile, ConfigFile); }).ContinueWith(t1 =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                {
                    ApplyFilter(node => true, false);
                    AddPreviousBookmarks();
                    Cursor = Cursors.Arrow;
                    BatchImportButton.IsEnabled = true;
                }));
            }
        );
    }

    // Adapted from Code Project post "Bind a TreeView to a Filterable Collection"
    public async void ApplyFilter(Func<ConfigTreeViewItem, bool> predicate, bool filteringTree)
    {
        // Rebuilds the visible tree from clones of the master tree, keeping nodes for which
        // predicate holds. A newer call cancels this one, so only the last result is shown. The
        // selected path is read first, so an unfiltered rebuild can select the same class again.
        FilteringCancellation.Cancel();
        FilteringCancellation = new CancellationTokenSource();
        var cancelToken = FilteringCancellation.Token;
        try
        {
            var tvi = ConfigTreeViewControl.TreeViewControl.SelectedItem as ConfigTreeViewItem;

            var tviPath = tvi?.Path;
            var tempItems = await RunFiltering(predicate, filteringTree);
            cancelToken.ThrowIfCancellationRequested();
            VisibleConfigHierarchy.Clear();
            VisibleConfigHierarchy = tempItems;
            ConfigTreeViewControl.Items = tempItems;
            if (!filteringTree)
                ConfigTreeViewControl.SelectTreeViewItem(tviPath);
        }
        catch (OperationCanceledException e)
        {
        }
    }

    private async Task<ObservableCollectionEx<ConfigTreeViewItem>> RunFiltering(Func<ConfigTreeViewItem, bool> predicate,
        bool filteringTree)
    {
        // Filters the copies returned by Clone, on a pool thread, and returns them as the new
        // visible roots.
        var filteredItems = new ObservableCollectionEx<ConfigTreeViewItem>();
        await Task.Run(async () =>
        {
            filteredItems.AddRange(ConfigHierarchy.Select(x => (ConfigTreeViewItem)x.Clone()));
            await ApplyFilterInternal(filteredItems, predicate, filteringTree);
        });

        return filteredItems;
    }

    /// <summary>
    /// Prunes nodes depth first. The allowed class list applies only to direct children of the root
    /// item, found as nodes whose parent points at the root entry, and only when filteringTree is
    /// false. With filteringTree true, a node that matches the predicate keeps its whole subtree
    /// unvisited. Otherwise children are pruned first, and a node is removed when it fails the
    /// predicate and has no children left, or when the allowed list is in use and does not name it
    /// (ignoring case).
    /// </summary>
    private async Task ApplyFilterInternal(ObservableCollectionEx<ConfigTreeViewItem> nodes,
        Func<ConfigTreeViewItem, bool> predicate, bool filteringTree)
    {
        var filters = new List<string>();
        if (nodes.Count > 0)
            filters = nodes[0].Parent == null ? new List<string>() :
                nodes[0].Parent.configPointer == nodes[0].rootConfigPointer ? CfgClassesList : new List<string>();
        if (filteringTree) filters = new List<string>();

        // Walking down from the last index means RemoveAt never shifts a node that has not been
        // visited yet.
        for (var i = nodes.Count - 1; i >= 0; i--)
        {
            var node = nodes[i];
            if (!predicate(node) || !filteringTree || !filters.IsEmpty())
            {
                await ApplyFilterInternal(node.Items, predicate, filteringTree);

                if (!predicate(node) && node.Items.Count == 0 ||
                    (!filters.IsEmpty() && !filters.Contains(node.Name, StringComparer.OrdinalIgnoreCase)))
                    nodes.RemoveAt(i);
            }
        }
    }

    private void OpenPreviousConfig()
    {
        // Allowed classes are read before the tree is built, since the first filter after loading
        // uses them. ClearData runs even when the saved file is no longer valid, leaving an empty
        // view.
        ReadSavedAllowedClasses();
        ClearData();
        if (!IsValid) return;
        FillRootClass();
    }

    private void ReadSavedAllowedClasses()
    {
        var path = PathProvider.GetBasePath(false) + "/settings/AllowedClasses.csv";
        if (File.Exists(path))
        {
            using var file = File.OpenText(path);
            while (!file.EndOfStream)
            {
                var line = file.ReadLine();
                // Splits at commas followed by an even number of quotes, that is, commas outside
                // quoted text. a,"b,c",d gives a, "b,c" and d, with the quotes kept.
                var parser = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
                CfgClassesList.AddRange(parser.Split(line).ToList());
            }
        }
    }

    private void ReadSavedBookmarksXml()
    {
        // Open saved bookmarks to populate after now the app is opened
        var f = IsolatedStorageFile.GetUserStoreForApplication();
        if (f.FileExists(@"TORDENEX/Bookmarks.xml"))
        {
            using var filestream = f.OpenFile(@"TORDENEX/Bookmarks.xml", FileMode.Open, FileAccess.Read);
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(filestream);
            // Every Path element anywhere in the document is read. Decoding it and removing spaces
            // gives the stored form, such as configFile>>CfgA.
            var savedClasses = xmlDoc.SelectNodes("//Path");
            if (savedClasses != null)
                foreach (XmlNode savedNodePath in savedClasses)
                    BookmarkPaths.Add(System.Net.WebUtility.HtmlDecode(savedNodePath.InnerText)
                        .Replace(" ", ""));
        }
    }

    private void AddBookmark(string[] classes, bool connected = false)
    {
        // Rebuilds a display path with spaced separators, so configFile, CfgA and B give
        // configFile >> CfgA >> B. Connected marks a bookmark whose class exists in the loaded
        // tree.
        var path = classes[0];
        for (uint j = 1; j < classes.Count(); j++) path = path + " >> " + classes[j];

        BookmarkedClasses.Add(new ClassBookmark { Name = classes.Last(), Connected = connected, Path = path });
    }

    private void AddPreviousBookmarks()
    {
        // Add previous bookmarks to configTree - aka the bookmarks did not exist before cache was loaded
        if (BookmarkPaths.Count > 0)
            foreach (var bookmarkPath in BookmarkPaths)
            {
                var classes = bookmarkPath.Split(">>");
                // Matching starts at segment 1, because segment 0 is the root name.
                AddClassFromBookmarks(ConfigHierarchy[0], classes, 1);
            }
    }

    private void AddClassFromBookmarks(ConfigTreeViewItem ctvi, string[] classes, int level)
    {
        // Follows the bookmark one segment per call. A result whose root pointer is still zero
        // counts as no match, and the bookmark is listed as unconnected. Reaching the last segment
        // lists it as connected. For configFile>>CfgA>>B, CfgA is found at level 1, and B at level
        // 2 ends the walk.
        var ctviResult = new ConfigTreeViewItem();

        ConfigItemHelper.IsIncludedSingleLayer(ctvi, classes[level], ref ctviResult);
        if (ctviResult.rootConfigPointer == IntPtr.Zero)
        {
            AddBookmark(classes);
            return;
        }

        if (level == classes.Length - 1)
        {
            AddBookmark(classes, true);
            return;
        }

        AddClassFromBookmarks(ctviResult, classes, ++level);
    }

    #endregion

    #region Class and Variable Changes

    private void OnContentRendered(object sender, EventArgs e)
    {
        // The order matters. The logger and the manual thread start first, settings supply
        // SelectedFile, and bookmarks are read before the load whose continuation restores them.
        // The previous file is opened last.
        LicenseFinder.MainWindow = this;
        BatchImportButton.IsEnabled = false;
        PremiumTORDENEX = LicenseFinder.CheckLicenseAccesibility();
        InitializeDefaultConfigTreeView();
        ReadSettings();
        ReadSavedBookmarksXml();
        OpenPreviousConfig();
    }

    private bool TryParsingNewValue(string value, string type)
    {
        // Checks that a value fits its row type before it is stored. Types other than number and
        // the two bool names, such as string and array, accept any text.
        switch (type)
        {
            // A value with '.' must parse as double; any other value must parse as long. For
            // example, "1.5" passes and "1e3" is rejected. Both read invariant, as the patch
            // writes them, on every locale.
            case "number":
            {
                if (value.Contains("."))
                {
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                        return true;
                }
                else
                {
                    if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                        return true;
                }

                break;
            }
            // Rows read from the cache are "boolean"; rows added in the VariableWindow are "bool".
            case "bool":
            case "boolean":
                if (bool.TryParse(value, out _))
                    return true;
                break;
            default:
                return true;
        }

        return false;
    }

    private void CreateClassChangeandInsert(ChangedVariable variableValue, string classPath)
    {
        // The variable is linked to its new PendingChange, so later removals and selections can
        // reach the class from it.
        var changedClass = new PendingChange { Path = classPath };
        variableValue.ParentPendingChange = changedClass;
        changedClass.ChangedVariables.Add(variableValue);
        PendingChanges.Add(changedClass);
    }

    private void InsertIntoExistingClassChange(PendingChange changedClass, ChangedVariable variableValue)
    {
        //If there is an existing variable changed on this same class
        var existingVariable =
            changedClass.ChangedVariables.SingleOrDefault(x => x.Name == variableValue.Name);
        // A repeated edit keeps the first original value. Editing a to b and then to c records c
        // with original a, so a revert returns to a.
        if (existingVariable != null)
        {
            changedClass.ChangedVariables.Remove(existingVariable);
            changedClass.ChangedVariables.Add(new ChangedVariable
            {
                Name = existingVariable.Name, Value = variableValue.Value,
                OriginalValue = existingVariable.OriginalValue, ParentPendingChange = changedClass
            });
        }
        else
        {
            variableValue.ParentPendingChange = changedClass;
            changedClass.ChangedVariables.Add(variableValue);
        }
    }

    private void InsertIntoPendingChanges(ChangedVariable variableValue, string classPath)
    {
        // This lookup relies on PendingChanges holding at most one entry per class path, which the
        // two insert paths below keep.
        var pendingChangesClass =
            PendingChanges.SingleOrDefault(x => x.Path == classPath);
        if (pendingChangesClass != null)
        {
            InsertIntoExistingClassChange(pendingChangesClass, variableValue);
        }
        else
        {
            CreateClassChangeandInsert(variableValue, classPath);
        }
    }

    public void Grid_OnCellEditingEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        // Records a finished text edit in the grid. An invalid value puts the old text back, and
        // an unchanged value stops here. Otherwise the row is marked edited at level 0, and the
        // edit is stored for inheriting classes and in PendingChanges. The master row then takes
        // the same value, and the manual details refresh.
        var variableValue = new ChangedVariable();
        var dataEdited = e.Row.Item as ClassEditorRow;
        if (dataEdited != null)
        {
            var tb = e.EditingElement as TextBox;
            if (tb != null)
            {
                var selected =
                    ConfigTreeViewControl.TreeViewControl.SelectedItem as ConfigTreeViewItem;
                if (selected != null)
                {
                    variableValue.Name = dataEdited.Name;
                    // The value before this edit becomes the original.
                    // InsertIntoExistingClassChange keeps the earlier original instead if the
                    // variable was already changed.
                    variableValue.OriginalValue = dataEdited.Value;
                    variableValue.Value = tb.Text;
                    var classPath = selected.Path;

                    // If an invalid input was entered revert back
                    var oldValue = selected.ClassVariables.Where(x => x.Name == variableValue.Name).Single();
                    if (!TryParsingNewValue(variableValue.Value, oldValue.Type))
                    {
                        tb.Text = oldValue.Value;
                        return;
                    }
                    // Only need to update the value being used to create new classes if it has its value changed, and it's the same value
                    if (string.Compare(tb.Text, variableValue.OriginalValue, true) == 0 && dataEdited.ToEdit != null)
                    {
                        variableValue.Value = dataEdited.ToEdit;
                    }

                    //Only if the value different from the existing one is recorded
                    if (oldValue.Value == variableValue.Value) return;

                    dataEdited.Value = variableValue.Value;
                    dataEdited.Edited = true;
                    var rowIndex = selected.ClassVariables.IndexOf(oldValue);
                    // The row now holds a value set by this class, so it becomes level 0 and moves
                    // to the top of the grid.
                    if (dataEdited.Level != "0")
                    {
                        dataEdited.Level = "0";
                        selected.ClassVariables.Move(rowIndex, 0);
                    }

                    // Reusing the entry for the same variable and class keeps one record per pair
                    // and updates the value that other classes will inherit.
                    var ecv = ExtendedChangedVariables.SingleOrDefault(
                        x => x.variableName == variableValue.Name && x.classPath == selected.Path);
                    if (ecv == null)
                    {
                        ExtendedChangedVariables.Add(new ExtendedChangedVariable
                        {
                            variableName = variableValue.Name, variableValue = variableValue.Value,
                            changedClass = selected, classPath = selected.Path, level = dataEdited.Level
                        });
                    }
                    else
                    {
                        ecv.variableValue = variableValue.Value;
                    }

                    InsertIntoPendingChanges(variableValue, classPath);

                    var found = true;
                    var masterCTVI = ConfigHierarchy[0];
                    // The master item is found by path, skipping the root segment, because the
                    // edited item may be a clone.
                    ConfigItemHelper.IsIncluded(ConfigHierarchy[0], classPath.Replace(" ", "").Split(">>"), 1, ref found,
                        ref masterCTVI);
                    var masterClassEditorRow =
                        masterCTVI.ClassVariables.Single(x => x.Name == variableValue.Name);
                    // After a refilter the grid shows copies of the master rows, and the patch and
                    // the next refilter read the master row.
                    masterClassEditorRow.Value = dataEdited.Value;
                    masterClassEditorRow.Edited = true;
                    masterClassEditorRow.Level = dataEdited.Level;

                    UpdateRowFromDocs(dataEdited);
                }
            }
        }
    }

    #endregion


    #region Config Changes

    ///Select Class
    private void SelectClassChange(PendingChange pc)
    {
        // Selecting a pending class selects that class in the tree.
        ConfigTreeViewControl.SelectTreeViewItem(pc.Path);
    }

    //Select Variable
    private void SelectVariableChange(ChangedVariable cv)
    {
        // Selecting a pending variable selects the class it belongs to.
        ConfigTreeViewControl.SelectTreeViewItem(cv.ParentPendingChange.Path);
    }

    private void PendingChanges_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        var item = sender as DependencyObject;
        if (item != null)
        {
            // The sender sits inside the item template, so the walk climbs visual parents until it
            // reaches the TreeView and reads its selection. SelectionClick calls this handler with
            // null event data.
            item = VisualTreeHelper.GetParent(item);
            while (item is not TreeView) item = VisualTreeHelper.GetParent(item);

            var tv = item as TreeView;
            if (tv != null)
            {
                var pendingChange = tv.SelectedItem as PendingChange;
                if (pendingChange != null)
                {
                    SelectClassChange(pendingChange);
                    return;
                }

                var changedVariable = tv.SelectedItem as ChangedVariable;
                if (changedVariable != null)
                {
                    SelectVariableChange(changedVariable);
                }
            }
        }
    }

    #endregion

    #region Changes revert

    private void ClearData()
    {
        // Empties every view of the current file so a new load starts clean. The export window is
        // closed because it was set up for the previous file.
        ClassData.Clear();
        ConfigBreadCrumbs.Clear();
        PendingChanges.Clear();
        ExtendedChangedVariables.Clear();
        ClassEditor.ItemsSource = new ObservableCollection<ClassEditorRow>();
        BookmarkedClasses.Clear();
        VisibleConfigHierarchy.Clear();
        ConfigHierarchy.Clear();
        BatchImportButton.IsEnabled = false;
        if (bWindow != null)
            bWindow.Close();
    }

    #endregion

    #region Buttons

    private void Load_Click(object sender, RoutedEventArgs e)
    {
        // Opens a cache file. The data is cleared before the file is checked, so an invalid choice
        // leaves an empty view. Settings are saved and the tree is built only for a valid file,
        // and a new export window is created for it.
        var openFileDialog = new OpenFileDialog
        {
            Title = "Select File",
            Filter = Filter ?? "All files (*.*)|*.*",
            InitialDirectory = IsValid ? Path.GetDirectoryName(SelectedFile) : null,
            RestoreDirectory = true
        };

        if (openFileDialog.ShowDialog() == false) return;
        SelectedFile = openFileDialog.FileName;
        appSettings.LastFileOpened = SelectedFile;
        ClearData();
        if (!IsValid) return;
        SaveSettings();
        FillRootClass();
        LoadBatchFilterWindow();
}

private void Bookmark_Click(object sender, RoutedEventArgs e)
{
    // Builds the full path by climbing parents until it reaches the item whose pointer is the root
    // entry, so B under CfgA gives configFile >> CfgA >> B. A path that is already bookmarked is
    // not added again.
    var tvi = ConfigTreeViewControl.TreeViewControl.SelectedItem as ConfigTreeViewItem;
    if (tvi != null)
    {
        var name = tvi.Name;
        var classPath = tvi.Name;
        while (tvi.configPointer != tvi.rootConfigPointer)
        {
            tvi = tvi.Parent;
            classPath = tvi.Name + " >> " + classPath;
        }

        var newBookmark = new ClassBookmark { Name = name, Path = classPath, Connected = true };
        var exists = BookmarkedClasses.Where(x => x.Path == classPath)
            .SingleOrDefault();
        if (exists == null)
        {
            // BookmarkPaths stores the path without spaces, the same form that is read back from
            // Bookmarks.xml.
            BookmarkPaths.Add(classPath.Replace(" ", ""));
            BookmarkedClasses.Add(newBookmark);
        }
    }
}

// Parse manuals
private void ParseLocalManuals(string manualLinks)
{
    // Each line of the table-of-contents file is scanned for manual pages under the local docs
    // folder.
    using var file = File.OpenText(manualLinks);
    string line;
    while ((line = file.ReadLine()) != null)
        CreateParameterClasses(line, PathProvider.GetBasePath(false) + "/docs");
}

private void ParseOnlineManuals()
{
    var content = "";
    // The download runs on a pool thread while this manual thread polls every 40 milliseconds.
    // Polling stops when text arrives or the task ends, so a failed download leaves the text empty
    // and nothing is parsed.
    var chunkTask = Task.Run(async () =>
    {
        content = await GetChunkString("https://manuals.example/wip/VBS4_DevSuite/Data/Tocs/VBS_DevSuite_Chunk0.js");
    });
    while (content.Length == 0 && !chunkTask.IsCompleted) Thread.Sleep(40);

    // Only text that starts with define is read as a table of contents.
    if (content.StartsWith("define"))
        CreateParameterClasses(content, "https://manuals.example/wip/VBS4_DevSuite", true);
}

private void ParseManuals()
{
    // A local copy of the manuals is used when it exists. Otherwise the online table of contents
    // is read.
    var manualPath = PathProvider.GetBasePath(false) + "/docs/Data/Tocs/Configuration_Content_Chunk0.js";
    if (File.Exists(manualPath))
        ParseLocalManuals(manualPath);
    else
        ParseOnlineManuals();
}

private void CreateParameterClass(string content, string manualAddress)
{
    // Splits the meta content on |, skipping empty parts and parts that start with %. Each name is
    // lowercased and gains this page's address, so CfgA|%x|CfgB adds the page under cfga and cfgb.
    // A name seen on several pages collects each of them.
    var parameterClasses = content.Split('|');
    for (var i = 0; i < parameterClasses.Length; i++)
        if (!parameterClasses[i].StartsWith('%') && parameterClasses[i].Length > 0)
        {
            if (ClassManuals.TryGetValue(parameterClasses[i].ToLowerInvariant(), out var manuals))
            {
                manuals.Add(manualAddress);
            }
            else
            {
                ClassManuals.TryAdd(parameterClasses[i].ToLowerInvariant(),
                    new List<string> { manualAddress });
            }
        }
}

private void ProcessHTMLManual(string manualPath, HtmlAgilityPack.HtmlDocument htmlDoc)
{
    // Only configuration manual pages carry class lists. Each meta tag named config has its quotes
    // and angle brackets removed and is cut after content= (8 characters), so a tag with content
    // CfgA|CfgB yields CfgA|CfgB.
    if (manualPath.Contains("/Content/Config_Manual", StringComparison.CurrentCultureIgnoreCase))
        foreach (var node in htmlDoc.DocumentNode.SelectNodes("//meta[@name='config']") ??
                             new HtmlNodeCollection(null))
        {
            var content = node.OuterHtml;
            content = Regex.Replace(content, @"[""<>]", "");
            content = content.Substring(content.IndexOf("content=") + 8);
            // Row details read ClassManuals on pool threads while this thread fills it.
            lock (ClassManuals) CreateParameterClass(content, manualPath);
        }
}

// Create Parameter classes list to be referenced+
private void CreateParameterClasses(string line, string pathPrefix, bool isWeb = false)
{
    // Splits the table-of-contents text at ':{i, so each piece names one page. A piece that
    // contains /Content gives the page path from that point on, appended to pathPrefix. Web pages
    // load through HtmlWeb, and missing local pages are skipped.
    var htmlDoc = new HtmlAgilityPack.HtmlDocument();
    var web = new HtmlWeb();

    var parameterClasses = line.Split("':{i");
    foreach (var parameterClass in parameterClasses)
        if (parameterClass.IndexOf("/Content") >= 0)
        {
            var manualPath = pathPrefix + parameterClass.Substring(parameterClass.IndexOf("/Content"));
            if (isWeb)
            {
                htmlDoc = web.Load(manualPath);
            }
            else
            {
                if (!File.Exists(manualPath))
                    continue;
                htmlDoc.Load(manualPath);
            }

            ProcessHTMLManual(manualPath, htmlDoc);
        }
}

/// <summary>
/// Creates a new client for each call, using the current user's default credentials, and disposes
/// of it once the text is read.
/// </summary>
private async Task<string> GetChunkString(string url)
{
    using HttpClient httpClient = new HttpClient(
        new HttpClientHandler { UseDefaultCredentials = true });
    return await httpClient.GetStringAsync(url);
}

private bool FillInParameterInfo(HtmlAgilityPack.HtmlDocument htmlDoc, string xpathExpression,
    ref ParameterDetails paramInfo)
{
    // The matched paragraphs are read in document order. The first is the name and the second the
    // type, and each further one adds a description line followed by a blank line. No match
    // returns false and leaves paramInfo unchanged.
    var htmlNode = htmlDoc.DocumentNode.SelectNodes(xpathExpression);
    if (htmlNode != null)
    {
        paramInfo.Name = System.Net.WebUtility.HtmlDecode(htmlNode[0].InnerText).Replace("\r\n", string.Empty);
        paramInfo.Type = System.Net.WebUtility.HtmlDecode(htmlNode[1].InnerText).Replace("\r\n", string.Empty);
        for (var x = 2; x < htmlNode.Count(); x++)
        {
            paramInfo.Description += System.Net.WebUtility.HtmlDecode(htmlNode[x].InnerText).Replace("\r\n", string.Empty) + Environment.NewLine;
            paramInfo.Description += Environment.NewLine;
        }
        return true;
    }

    return false;
}

private ParameterDetails GetParameterInfo(string className, string parameter, string parameterValue,
    ref bool descriptionFound, Dictionary<string, List<string>> classManuals)
{
    // Searches each manual page listed for the class for a table row whose first paragraph equals
    // the parameter, ignoring case, and then for the parameter followed by [] as an array. The
    // first page that matches ends the search. XPath 1.0 has no lowercase function, so translate
    // maps capital letters before the comparison, and maxSpeed matches a row reading MaxSpeed or
    // maxspeed[].
    List<string>? manualAddresses;
    var web = new HtmlWeb();
    var pDetails = new ParameterDetails();
    // The manual parsing thread adds to the dictionary and its lists under this lock, so the
    // addresses are copied under it.
    lock (classManuals)
        manualAddresses = classManuals.TryGetValue(className, out var addresses) ? addresses.ToList() : null;
    if (manualAddresses != null)
    {
        foreach (var manual in manualAddresses)
        {
            var htmlDoc = web.Load(manual);
            var lowerVariableName = parameter.ToLowerInvariant();
            var xpathExpression =
                "//tr[td[p[1][translate(text(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') = '" +
                lowerVariableName + "']]]//p";
            if (FillInParameterInfo(htmlDoc, xpathExpression, ref pDetails))
            {
                descriptionFound = true;
                break;
            }

            xpathExpression =
                "//tr[td[p[1][translate(text(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') = '" +
                lowerVariableName + "[]']]]//p";
            if (FillInParameterInfo(htmlDoc, xpathExpression, ref pDetails))
            {
                descriptionFound = true;
                break;
            }
        }
    }

    // Without a match, the name falls back to the parameter itself. The value is always the row's
    // current value.
    if (pDetails.Name == string.Empty) pDetails.Name = parameter;
    pDetails.Value = parameterValue;
    return pDetails;
}

private void FillPendingChangeToRoot(Entry newPatch, PendingChange pendingChange)
{
    // A change on the root itself writes its variables at the top level of the patch, using the
    // current rows of the root item.
    var topMostClass = ConfigHierarchy[0];
    foreach (var changedVariable in pendingChange.ChangedVariables)
    {
        var cev = topMostClass.ClassVariables.Single(x => x.Name == changedVariable.Name);
        EntryHelper.FillEntryVariables(newPatch, cev);
    }
}

private void FillPendingChangeInPatch(Entry newPatch, PendingChange pendingChange, ref List<string> requiredAddons)
{
    // A path with no second > has no >> separator, so it is the root itself.
    if (StringHelper.SecondIndexOf(pendingChange.Path, '>') < 0)
    {
        FillPendingChangeToRoot(newPatch, pendingChange);
        return;
    }

    var topMostClass = ConfigHierarchy[0];
    var patchPath = pendingChange.Path.Replace(" ", "");
    // Drops the root segment: configFile >> CfgA >> B becomes configFile>>CfgA>>B and then
    // CfgA>>B.
    patchPath = patchPath.Substring(StringHelper.SecondIndexOf(patchPath, '>') + 1);
    var newClass = newPatch;
    while (patchPath.Length > 0)
    {
        // SetupClassEntries adds one class level to the patch and moves topMostClass and patchPath
        // along. The loop stops when no >> remains. The variables are then written into the
        // deepest class, using the rows of the matching item.
        newClass = EntryHelper.SetupClassEntries(newPatch, newClass, ref topMostClass, ref patchPath, ref requiredAddons);
        var index = StringHelper.SecondIndexOf(patchPath, '>');
        if (index < 0)
            break;

        patchPath = patchPath.Substring(index + 1);
    }

    foreach (var changedVariable in pendingChange.ChangedVariables)
    {
        var cev = topMostClass.ClassVariables.Single(x => x.Name == changedVariable.Name);
        EntryHelper.FillEntryVariables(newClass, cev);
    }
}

private string GetFileBankPath()
{
    // The locations are checked in this order and the first existing FileBank wins. Null means
    // none was found.
    var fileBankPath1 = DataDrivePrefix + "\\tools\\blue\\FileBank\\FileBank.exe";
    if (File.Exists(fileBankPath1)) 
        return fileBankPath1;

    var fileBankPath2 = DataDrivePrefix + "\\tools\\FileBank\\FileBank.exe";
    if (File.Exists(fileBankPath2)) 
        return fileBankPath2;

    var fileBankPath3 = PathProvider.GetBasePath(false) + "\\FileBank.exe";
    if (File.Exists(fileBankPath3)) 
        return fileBankPath3;

    return null;
}

private void BuildPBO(string directoryPath, string patchName)
{
    var fileBankPath = GetFileBankPath();
    if (fileBankPath == null)
    {
        ShowMessage(true, Tools.TORDENEX.Properties.Resources.AppName, Tools.TORDENEX.Properties.Resources.FileBankNotFound);
        return;
    }

    // An empty installation folder, which stands for the registry default, is replaced by the
    // tool's base path.
    var filebankOutput = VBSInstallationDirectory == "" ? PathProvider.GetBasePath(false) : VBSInstallationDirectory;
    if (!Directory.Exists(filebankOutput))
    {
        ShowMessage(true, Tools.TORDENEX.Properties.Resources.AppName,
            "Path of VBS Installation Directory does not exist.\nPlease adjust it accordingly in Settings to continue.");
        return;
    }

    filebankOutput += Tools.TORDENEX.Properties.Resources.PBOOutputDirectory;
    Directory.CreateDirectory(filebankOutput);
    // FileBank packs directoryPath into the output folder, using patchName as its prefix. Waiting
    // for it to exit means the success prompt appears only after the build has finished.
    Process.Start("\"" + fileBankPath + "\"",
        $" -property prefix={patchName} -o \"{filebankOutput}\" \"{directoryPath}\"").WaitForExit();

    if (ShowQuestion(false, Tools.TORDENEX.Properties.Resources.AppName, Tools.TORDENEX.Properties.Resources.SuccessfulPBOBuild,
            "", "OK, Open PBO Folder") == (int)System.Windows.Forms.DialogResult.OK &&
        Directory.Exists(filebankOutput)) Process.Start("explorer.exe", filebankOutput);
}

private bool SavePatch(Entry newPatch, string directoryPath)
{
    // Creates the patch folder and writes config.cpp into it, returning the parser's success flag.
    Directory.CreateDirectory(directoryPath);
    return ConfigParser.Save(newPatch, directoryPath + "\\config.cpp");
}

// Only called when at least one change was made
public void SaveAsConfigPatch(bool buildPBO)
{
    // Builds a new config that holds a CfgPatches entry named configpatch_ followed by the local
    // time as 14 digits, and then every pending change. Required addons collected while classes
    // are set up are listed once each. The result goes into its own folder under
    // DefaultAddonLocation.
    Directory.CreateDirectory(DefaultAddonLocation);
    var newPatch = (Entry)ConfigParser.Create();
    var cfgPatches = newPatch.AddClass("CfgPatches", "", false, false, false);
    var patchName = "configpatch_" + DateTime.Now.ToString("yyyyMMddHHmmss");
    var cfgPatch = cfgPatches.AddClass(patchName, "", false, false, false);
    cfgPatch.AddArray("units");
    cfgPatch.AddArray("weapons");
    cfgPatch.AddDoubleValue("requiredVersion", 0.1);
    var requiredAddons = new List<string>();
    foreach (var pendingChange in PendingChanges) FillPendingChangeInPatch(newPatch, pendingChange, ref requiredAddons);

    var requiredAddonArray = cfgPatch.AddArray("requiredAddons");
    // Several changes can need the same addon, so duplicates are removed before the array is
    // filled.
    requiredAddons = requiredAddons.Distinct().ToList();
    foreach (var requiredAddon in requiredAddons) requiredAddonArray.AddTextArrayElement(requiredAddon);

    var dir = DefaultAddonLocation + "\\" + patchName;
    var saveState = SavePatch(newPatch, dir);
    // With buildPBO set, a saved folder is packed and the method returns without the save
    // dialog. A failed save reports the failure instead.
    if (buildPBO && saveState)
    {
        BuildPBO(dir, patchName);
        return;
    }

    if (saveState)
    {
        if (ShowQuestion(false, Tools.TORDENEX.Properties.Resources.AppName, Tools.TORDENEX.Properties.Resources.SuccessfulSaving,
                "", "OK,Open Patch Folder") == (int)System.Windows.Forms.DialogResult.OK && Directory.Exists(dir))
            Process.Start("explorer.exe", dir);
    }
    else
    {
        ShowMessage(false, Tools.TORDENEX.Properties.Resources.AppName, Tools.TORDENEX.Properties.Resources.FailedSaving);
    }
}

private async void UpdateRowFromDocs(ClassEditorRow row)
{
    // Shows manual details for a row. Each call cancels the previous lookup, so a slow page cannot
    // overwrite the details of a newer selection.
    GetParameterInfoCancellation.Cancel();
    GetParameterInfoCancellation = new CancellationTokenSource();
    var cancelToken = GetParameterInfoCancellation.Token;
    var tvi = ConfigTreeViewControl.TreeViewControl.SelectedItem as ConfigTreeViewItem;
    try
    {
        var rowInfo = await GetRowInfo(tvi, row);
        cancelToken.ThrowIfCancellationRequested();
        ParameterInfo = rowInfo;
    }
    catch (OperationCanceledException e)
    {
        return;
    }
}

private async Task<ParameterDetails> GetRowInfo(ConfigTreeViewItem tvi, ClassEditorRow row)
{
    // Asks the manuals of the selected class and then of each ancestor, stopping at the first
    // match or before the root, which has no parent. The result of the last attempt is returned,
    // so a failed search still yields the parameter name and value.
    var descriptionFound = false;
    var pDetails = new ParameterDetails();
    var manuals = ClassManuals;
    await Task.Run(delegate
    {
        while (tvi.Parent != null && !descriptionFound)
        {
            pDetails = GetParameterInfo(tvi.Name.ToLower(), row.Name, row.Value, ref descriptionFound,
                manuals);
            tvi = tvi.Parent;
        }
    });

    return pDetails;
}

private void SelectedRowChanged(object sender, SelectionChangedEventArgs e)
{
    if (sender is DataGrid grid)
    {
        var row = grid.SelectedItem as ClassEditorRow;
        // Any row selection refreshes the details panel.
        if (row != null) UpdateRowFromDocs(row);
    }
}

private void RevertChangedVariable(ref ObservableCollection<ClassEditorRow> items, ChangedVariable cv)
{
    // Puts a changed row back to its original value and level in items, then reorders items into a
    // new collection that is returned through the ref. The same edit is undone in each class it
    // was carried into, but only where the value still equals the edited one. The edit's record is
    // then dropped.
    var cer = items.Single(x => x.Name == cv.Name);
    if (cv.Value == cv.OriginalValue && !cer.Edited) items.Remove(cer);
    if (cer.IsAdded) items.Remove(cer);
    cer.Value = cv.OriginalValue;
    cer.Edited = false;
    cer.Level = cer.OriginalLevel;
    items = new ObservableCollection<ClassEditorRow>(items
        .OrderBy(LevelValue).ThenBy(x => x.Edited));
    var masterClassPath = cv.ParentPendingChange.Path;
    var extendedCV = ExtendedChangedVariables.SingleOrDefault(x =>
        x.variableName == cv.Name && x.classPath == masterClassPath);
    if (extendedCV != null)
    {
        foreach (var classItem in extendedCV.updatedClasses)
        {
            var classCER = classItem.ClassVariables.Single(x => x.Name == cv.Name);
            if (classCER.Value == cv.Value)
            {
                classCER.Value = cv.OriginalValue;
                classCER.Edited = false;
                classCER.Level = classCER.OriginalLevel;
                classItem.ClassVariables = new ObservableCollection<ClassEditorRow>(classItem.ClassVariables
                    .OrderBy(LevelValue).ThenBy(x => x.Edited));
            }
        }

        ExtendedChangedVariables.Remove(extendedCV);
    }
}

private void DeleteChangeTrashbin(object sender)
{
    var tv = sender as TreeView;
    if (tv != null)
    {
        // Reverts a change clicked in the pending list. The revert works on the master item's
        // rows. The result is then placed on the visible clone, and in the grid when that class is
        // shown.
        var items = new ObservableCollection<ClassEditorRow>();
        var found = true;
        var classPathToDeleteFrom = "";

        var pendingChange = tv.SelectedItem as PendingChange;
        if (pendingChange != null)
        {
            // reset back to original values
            var masterCTVI = ConfigHierarchy[0];
            classPathToDeleteFrom = pendingChange.Path;
            ConfigItemHelper.IsIncluded(ConfigHierarchy[0],
                classPathToDeleteFrom.Replace(" ", "").Split(">>"), 1, ref found,
                ref masterCTVI);
            items = masterCTVI.ClassVariables;
            DeleteChangedClass(pendingChange, ref items);
        }
        else
        {
            var changedVariable = tv.SelectedItem as ChangedVariable;
            if (changedVariable != null)
            {
                var masterCTVI = ConfigHierarchy[0];
                classPathToDeleteFrom = changedVariable.ParentPendingChange.Path;
                ConfigItemHelper.IsIncluded(ConfigHierarchy[0],
                    classPathToDeleteFrom.Replace(" ", "").Split(">>"), 1, ref found,
                    ref masterCTVI);
                items = masterCTVI.ClassVariables;
                DeleteChangedVariable(changedVariable, ref items);
            }
        }

        if (VisibleConfigHierarchy.Count < 1) return;

        found = true;
        var updatedCTVI = VisibleConfigHierarchy[0];
        ConfigItemHelper.IsIncluded(VisibleConfigHierarchy[0],
            classPathToDeleteFrom.Replace(" ", "").Split(">>"), 1, ref found,
            ref updatedCTVI);
        if (found) updatedCTVI.ClassVariables = items;

        var classItem = ConfigTreeViewControl.TreeViewControl.SelectedItem as ConfigTreeViewItem;
        if (classItem != null && classItem.Path == classPathToDeleteFrom)
            ClassEditor.ItemsSource = items;
    }
}

private void DeleteChangeSelected(object sender)
{
    var tv = sender as TreeView;
    if (tv != null)
    {
        // Reverts the selected pending entry against the rows shown in the grid, then stores those
        // rows on the master item of the class named in the path box.
        var items = ClassEditor.ItemsSource as ObservableCollection<ClassEditorRow>;

        var pendingChange = tv.SelectedItem as PendingChange;
        if (pendingChange != null)
            DeleteChangedClass(pendingChange, ref items);
        else
        {
            var changedVariable = tv.SelectedItem as ChangedVariable;
            if (changedVariable != null) DeleteChangedVariable(changedVariable, ref items);
        }

        //Reset what we are looking at 
        ClassEditor.ItemsSource = items;
        var classItem = ConfigTreeViewControl.TreeViewControl.SelectedItem as ConfigTreeViewItem;
        if (classItem != null)
        {
            var found = true;
            var masterCTVI = ConfigHierarchy[0];
            ConfigItemHelper.IsIncluded(ConfigHierarchy[0],
                ClassPathText.Replace(" ", "").Split(">>"), 1, ref found,
                ref masterCTVI);
            masterCTVI.ClassVariables = items;
        }
    }
}

private void DeleteAddedClass(PendingChange pc)
{
    // Removes only a class that has no native entry, since a class from the cache stays when its
    // edits are reverted. The segments after the root are looked up from level 0, and the class is
    // removed from the master tree, the visible tree and the history.
    var classesForDeletion = pc.Path.Replace("\"", "").Replace(" ", "").Split(">>").Skip(1).ToArray();
    var found = true;
    var addedClass = new ConfigTreeViewItem();
    var masterClass = new ConfigTreeViewItem();
    ConfigItemHelper.IsIncluded(ConfigHierarchy[0], classesForDeletion, 0, ref found, ref masterClass);
    if (masterClass.configPointer == IntPtr.Zero)
    {
        masterClass.Parent?.Items.Remove(masterClass);
        if (ConfigTreeViewControl.Items.Count > 0)
        {
            ConfigItemHelper.IsIncluded(ConfigTreeViewControl.Items[0], classesForDeletion, 0, ref found,
                ref addedClass);
            // A class the tree filter hides is not found; the ancestor where the lookup stopped stays.
            if (found) addedClass.Parent?.Items.Remove(addedClass);
        }

        DeleteFromBrowsingHistory(pc.Path);
    }
}

private void DeleteChangedClass(PendingChange pc, ref ObservableCollection<ClassEditorRow> items)
{
    //Revert any variable changes we made
    foreach (var cv in pc.ChangedVariables) RevertChangedVariable(ref items, cv);
    // Variables are reverted before the class is removed, and then the pending entry is removed.
    DeleteAddedClass(pc);
    PendingChanges.Remove(pc);
}

private void DeleteChangedVariable(ChangedVariable cv, ref ObservableCollection<ClassEditorRow> items)
{
    //Revert any variable changes we made
    RevertChangedVariable(ref items, cv);
    // Reverting the last variable of a class removes the whole pending entry, together with the
    // class if it was added.
    if (cv.ParentPendingChange.ChangedVariables.Count == 1)
    {
        DeleteAddedClass(cv.ParentPendingChange);
        PendingChanges.Remove(cv.ParentPendingChange);
    }
    else
    {
        cv.ParentPendingChange.ChangedVariables.Remove(cv);
    }
}

private void CopyPendingChangePath(object sender)
{
    var tv = sender as TreeView;
    if (tv != null)
    {
        var pendingChange = tv.SelectedItem as PendingChange;
        if (pendingChange != null)
        {
            // Ctrl+C copies a class path, or name = value for a variable.
            Clipboard.SetText(pendingChange.Path);
            Clipboard.GetText();
            return;
        }

        var changedVariable = tv.SelectedItem as ChangedVariable;
        if (changedVariable != null)
        {
            Clipboard.SetText(changedVariable.Name + " = " + changedVariable.Value);
            Clipboard.GetText();
        }
    }
}

private void PendingChanges_OnKeyUp(object sender, KeyEventArgs e)
{
    // Delete reverts the selected entry, and Ctrl+C copies it.
    switch (e.Key)
    {
        case Key.Delete:
            DeleteChangeSelected(sender);
            break;
        case Key.C when (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control:
            CopyPendingChangePath(sender);
            break;
    }
}

private void PendingChanges_OnDoubleClick(object sender, MouseButtonEventArgs e)
{
    var tv = sender as TreeView;
    if (tv != null)
    {
        var pendingChange = tv.SelectedItem as PendingChange;
        if (pendingChange != null)
        {
            // A double-click copies the path in the config form from CreateConfigPath, not the
            // display path.
            StringHelper.CreateConfigPath(pendingChange.Path, out var configPath);
            Clipboard.SetText(configPath);
            Clipboard.GetText();
            return;
        }

        var changedVariable = tv.SelectedItem as ChangedVariable;
        if (changedVariable != null)
        {
            Clipboard.SetText(changedVariable.Name + " = " + changedVariable.Value);
            Clipboard.GetText();
        }
    }
}

#endregion

#region Misc

private void Inheritance_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
{
    if (e.OriginalSource is ListBox grid)
    {
        var inheritanceItem = grid.SelectedItem as InheritanceItem;
        // Choosing an inheritance item selects that class in the tree.
        if (inheritanceItem != null) ConfigTreeViewControl.SelectTreeViewItem(inheritanceItem.Path);
    }
}

private void Bookmarks_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
{
    var tb = sender as TextBlock;
    if (tb != null)
    {
        // Climbs from the clicked text to its ListBox to read the selected bookmark.
        var item = VisualTreeHelper.GetParent(tb);
        while (item is not ListBox) item = VisualTreeHelper.GetParent(item);
        var lb = item as ListBox;
        var bookmarkClass = lb.SelectedItem as ClassBookmark;
        if (bookmarkClass != null) ConfigTreeViewControl.SelectTreeViewItem(bookmarkClass.Path);
    }
}

private void Filename_OnMouseDown(object sender, MouseButtonEventArgs e)
{
    // A double-click copies the file name text.
    if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
    {
        var tb = sender as TextBlock;
        if (tb != null)
        {
            Clipboard.SetText(tb.Text);
            Clipboard.GetText();
        }
    }
}

private void Bookmarks_OnMouseUp(object sender, MouseButtonEventArgs e)
{
    var deleteButton = sender as DependencyObject;
    if (deleteButton != null)
    {
        // The delete button sits inside a list item. Its bookmark is removed from both lists,
        // using the form without spaces for BookmarkPaths.
        var item = VisualTreeHelper.GetParent(deleteButton);
        while (item is not ListBoxItem) item = VisualTreeHelper.GetParent(item);

        var listBoxItem = item as ListBoxItem;
        if (listBoxItem != null)
        {
            var bookmark = listBoxItem.Content as ClassBookmark;
            BookmarkPaths.Remove(bookmark.Path.Replace(" ", ""));
            BookmarkedClasses.Remove(bookmark);
        }
    }
}

private void GridSplitter_MouseEnter(object sender, MouseEventArgs e)
{
    // The resize cursor is kept while a splitter is dragged, even past its edge.
    Mouse.OverrideCursor = Cursors.SizeWE;
}

private void GridSplitter_MouseLeave(object sender, MouseEventArgs e)
{
    Mouse.OverrideCursor = null;
}

private void DataGridFilter_OnKeyUp(object sender, KeyEventArgs e)
{
    // Enter
    if (e.Key == Key.Enter) SetDataRowVisibility();
}

private void SetDataRowVisibility()
{
    foreach (var v in ClassEditor.ItemsSource)
    {
        var row = (ClassEditorRow)v;
        // A row is hidden when the filter has text and the name does not contain it, ignoring
        // case, so an empty filter shows every row.
        if (!row.Name.Contains(DataGridFilterText, StringComparison.InvariantCultureIgnoreCase) &&
            !string.IsNullOrEmpty(DataGridFilterText))
            row.Visible = false;
        else
            row.Visible = true;
    }
}

private void AddonLocation_OnClick(object sender, RoutedEventArgs e)
{
    var dialog = new FolderBrowserDialog
    {
        Description = "Select a folder",
        UseDescriptionForTitle = true
    };

    if (!string.IsNullOrWhiteSpace(DefaultAddonLocation)) dialog.SelectedPath = DefaultAddonLocation;

    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
    {
        // The chosen folder is lowercased and saved at once.
        DefaultAddonLocation = dialog.SelectedPath.ToLowerInvariant();
        SaveSettings();
        OnPropertyChanged("DefaultAddonLocation");
    }
}

private void InstallationDirectory_OnClick(object sender, RoutedEventArgs e)
{
    var dialog = new FolderBrowserDialog
    {
        Description = "Select a folder",
        UseDescriptionForTitle = true
    };

    if (!string.IsNullOrWhiteSpace(VBSInstallationDirectory)) dialog.SelectedPath = VBSInstallationDirectory;

    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
    {
        VBSInstallationDirectory = dialog.SelectedPath.ToLowerInvariant();
        SaveSettings();
        OnPropertyChanged("VBSInstallationDirectory");
    }
}

#endregion

#region Main Window Command Methods

private void AddEntry_Click(object sender, RoutedEventArgs e)
{
    // Opens a non-modal entry window, placed by VariableWindow_Loaded.
    var variableWindow = new VariableWindow(this, "Add Entry");
    variableWindow.Loaded += VariableWindow_Loaded;
    variableWindow.ShowInTaskbar = false;
    variableWindow.Show();
}

public void AddClassToSelected(string name, string baseName)
{
    if (ConfigTreeViewControl.TreeViewControl.SelectedItem is ConfigTreeViewItem selected)
    {
        // Adds a class under the selected one through the master tree, passing fields shaped like
        // a batch line: kind, parent path, name and base. The base check runs before AddNewClass
        // reaches its first await, so a rejected base is already in invalidEntries when the call
        // returns.
        var found = true;
        var masterCTVI = ConfigHierarchy[0];
        ConfigItemHelper.IsIncluded(ConfigHierarchy[0], selected.Path.Replace(" ", "").Split(">>"), 1, ref found,
            ref masterCTVI);
        if (!found)
            return;

        var configLine = new[] { "C", selected.Path, name, baseName };
        var invalidEntries = new List<string>();
        AddNewClass(masterCTVI, configLine, invalidEntries, true);
        if (!invalidEntries.IsEmpty())
        {
            var errorMessage = "Base path \"" + baseName.Replace("\"", "") +
                               "\" is not allowed for this class. Class will not be created.";
            Log.Warn("Config Patch Builder", errorMessage);
            ShowMessage(true, Tools.TORDENEX.Properties.Resources.AppName, errorMessage);
        }
    }
}

private bool IsAllowedBaseClass(string parentPath, string basePath)
{
    // A base is accepted when it is an ancestor of the new class's parent, so the parent path
    // starts with it. It is also accepted when it is a sibling, so its parent equals the new
    // class's parent. For example, with parent "configFile>>CfgA", the base "configFile>>CfgA>>X"
    // passes and "configFile>>CfgB>>X" fails. Comparisons ignore case.
    // Whole segments are compared, so "configFile>>Cfg" is no ancestor of "configFile>>CfgA".
    if (!(parentPath + ">>").StartsWith(basePath + ">>", StringComparison.InvariantCultureIgnoreCase))
    {
        // A base with no >> is compared whole with the parent path.
        var lastIndex = basePath.LastIndexOf(">>");
        var invalidPath = lastIndex < 0 ? basePath : basePath.Substring(0, lastIndex);
        if (!string.Equals(parentPath, invalidPath, StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }
    }

    return true;
}

public async void AddNewClass(ConfigTreeViewItem selected, string[] fields, List<string> invalidEntries, bool applyFilter = false)
{
    // Adds a class named fields[2] under selected, with base path fields[3], unless a child with
    // exactly that name exists. The base is looked up in the native tree and then among added
    // classes. If neither has it, the user may go on with no base entry, and choosing No, index 0,
    // stops. The new item goes first among the children, gets suggested subclasses from its base,
    // loads its rows and inheritance, and is recorded in PendingChanges as an added class.
    var name = fields[2];
    var basePath = fields[3];

    if (selected.Items.SingleOrDefault(x => x.Name == name) == null)
    {
        var parentPath = selected.Path.Replace(" ", "").Replace("\"", "");
        basePath = basePath.Replace(" ", "").Replace("\"", "");
        var basePointer = Entry.Zero;
        PendingChange pendingChange;
        if (basePath.IsNotNullOrEmpty())
        {
            if (!IsAllowedBaseClass(parentPath, basePath))
            {
                invalidEntries.Add(string.Join(",", fields));
                return;
            }
            var baseFields = basePath.Split(">>");
            ConfigItemHelper.FindBasePointer(selected.rootConfigPointer, baseFields, 1, ref basePointer);
            if (basePointer == IntPtr.Zero)
            {
                var found = true;
                var foundClass = ConfigHierarchy[0];
                ConfigItemHelper.IsIncluded(ConfigHierarchy[0], baseFields, 1, ref found, ref foundClass);

                if (found)
                    basePointer = foundClass.configPointer;
                else if (ShowQuestion(false, Tools.TORDENEX.Properties.Resources.AppName,
                             "Base class " + basePath + " does not exist yet. Do you want to continue?", "",
                             "No,Yes") == 0)
                    return;
            }
        }

        var childItem = new ConfigTreeViewItem
        {
            Name = name,
            rootConfigPointer = selected.rootConfigPointer,
            baseConfigPointer = basePointer,
            Parent = selected,
            Path = selected.Path + " >> " + name
        };
        
        if (basePath.IsNotNullOrEmpty()) childItem.BasePath = basePath;
        // Suggested subclasses come from the base chain, so a zero base pointer gives none.
        childItem.SubClasses = GatherSubClasses(basePointer, new ObservableCollectionEx<ConfigTreeViewItem>());
        selected.Items.Insert(0, childItem);
        childItem.ClassVariables = await GetClassData(childItem);
        childItem.InheritanceItems = await GetInheritanceData(childItem);
        pendingChange = new PendingChange
            { Path = selected.Path + " >> " + name, AddedClass = true, BaseClassPath = basePath };
        PendingChanges.Add(pendingChange);
        selected.IsExpanded = true;

        if (applyFilter)
        {
            // Refiltering with the tree's filter text shows the new class in the visible tree.
            var filterText = ConfigTreeViewControl.FilterText ?? "";
            ApplyFilter(node => node.Name.Contains(filterText, StringComparison.InvariantCultureIgnoreCase), false);
        }
    }
}

public void AddNewClassValue(ClassEditorRow newValue)
{
    // Adds or updates a variable on the selected class. Invalid values and empty names are
    // ignored. A new name is inserted at the top and marked as added. An existing row whose value
    // differs, ignoring case, is marked edited at level 0 and moved up. The rows are then shared
    // with the master item, and the edit is recorded for inheriting classes and in PendingChanges.
    if (ConfigTreeViewControl.TreeViewControl.SelectedItem is ConfigTreeViewItem selected)
    {
        if (!TryParsingNewValue(newValue.Value, newValue.Type) || newValue.Name == "")
            return;

        //Add class variable into PendingChange
        var classNamePath = selected.Path;
        var rowEntry = selected.ClassVariables.SingleOrDefault(x => x.Name == newValue.Name);
        // Reverting puts back the value the row held; a value new to the class has none.
        var originalValue = rowEntry != null ? rowEntry.Value : newValue.Value;
        if (rowEntry == null)
        {
            newValue.IsAdded = true;
            selected.ClassVariables.Insert(0, newValue);
        }
        else if (!string.Equals(newValue.Value, rowEntry.Value, StringComparison.InvariantCultureIgnoreCase))
        {
            rowEntry.Value = newValue.Value;
            rowEntry.Edited = true;
            var rowIndex = selected.ClassVariables.IndexOf(rowEntry);
            if (rowEntry.Level != "0")
            {
                rowEntry.Level = "0";
                selected.ClassVariables.Move(rowIndex, 0);
            }
        }

        //Update edited value in masterHierarchy as well, so we know if we should inherit updated values
        var found = true;
        var masterCTVI = ConfigHierarchy[0];
        ConfigItemHelper.IsIncluded(ConfigHierarchy[0], selected.Path.Replace(" ", "").Split(">>"), 1, ref found,
            ref masterCTVI);
        // Assigning the same collection keeps the clone and the master item in step.
        masterCTVI.ClassVariables = selected.ClassVariables;
        var ecv = ExtendedChangedVariables.SingleOrDefault(x =>
            x.variableName == newValue.Name && x.classPath == masterCTVI.Path);
        if (ecv == null)
        {
            ExtendedChangedVariables.Add(new ExtendedChangedVariable
            {
                variableName = newValue.Name, variableValue = newValue.Value, changedClass = masterCTVI,
                classPath = masterCTVI.Path, level = "0"
            });
        }
        else
        {
            ecv.variableValue = newValue.Value;
        }

        var variableValue = new ChangedVariable()
            { Name = newValue.Name, Value = newValue.Value, OriginalValue = originalValue };
        InsertIntoPendingChanges(variableValue, classNamePath);
    }
}

public void UpdateBrowsingHistory(string path)
{
    // The same path twice in a row is stored only once.
    if (BrowsingHistory.Count() > 0 &&
        path == BrowsingHistory.Last())
        return;

    BrowsingHistory.Enqueue(path);
    // The index follows the newest entry, also when Enqueue dropped the oldest one.
    HistoryIndex = BrowsingHistory.Count - 1;
    OnPropertyChanged("BackwardsEnabled");
    OnPropertyChanged("ForwardsEnabled");
}

public void DeleteFromBrowsingHistory(string path)
{
    // Removes every occurrence of the path and moves the index to the last entry, which is -1 for
    // an empty history.
    while (BrowsingHistory.Remove(path))
        HistoryIndex = BrowsingHistory.Count() - 1;
}

/// <summary>
/// Returns a browsing history tvi path - in order to update on a separate thread to not cause deadlock
/// from a tvi assigned to the class editor and the browsing history being seen as synced at the same time
/// </summary>
private async Task<string> GetBrowsingHistoryPath(int index)
{
    var tviPath = "";
    await Task.Run(delegate { tviPath = BrowsingHistory.ElementAt(index); });
    return tviPath;
}

private async void HistoryBack()
{
    // Each navigation cancels the previous one, and the index moves only after the path is read.
    // RemoveHistory is false while the class is selected, so the selection keeps the forward
    // entries. Setting it to true afterwards makes the next user selection drop them.
    HistoryNavigationCancellation.Cancel();
    HistoryNavigationCancellation = new CancellationTokenSource();
    var cancelToken = HistoryNavigationCancellation.Token;
    try
    {
        if (HistoryIndex > 0)
        {
            var newIndex = HistoryIndex - 1;
            var tviPath = await GetBrowsingHistoryPath(newIndex);

            cancelToken.ThrowIfCancellationRequested();

            RemoveHistory = false;
            HistoryIndex--;
            ConfigTreeViewControl.SelectTreeViewItem(tviPath);
            OnPropertyChanged("BackwardsEnabled");
            OnPropertyChanged("ForwardsEnabled");
            RemoveHistory = true;
        }
    }
    catch (OperationCanceledException e)
    {
        return;
    }
}

private void HistoryBack_Click(object sender, RoutedEventArgs e)
{
    HistoryBack();
}

private async void HistoryForward()
{
    // Works like HistoryBack in the other direction. Arriving at the last entry leaves
    // RemoveHistory false, because there are no forward entries to drop.
    HistoryNavigationCancellation.Cancel();
    HistoryNavigationCancellation = new CancellationTokenSource();
    var cancelToken = HistoryNavigationCancellation.Token;
    try
    {
        if (HistoryIndex < BrowsingHistory.Count - 1)
        {
            var newIndex = HistoryIndex + 1;
            var tviPath = await GetBrowsingHistoryPath(newIndex);

            cancelToken.ThrowIfCancellationRequested();

            RemoveHistory = false;
            HistoryIndex++;
            ConfigTreeViewControl.SelectTreeViewItem(tviPath);
            OnPropertyChanged("BackwardsEnabled");
            OnPropertyChanged("ForwardsEnabled");
            if (HistoryIndex == BrowsingHistory.Count - 1)
            {
                RemoveHistory = false;
                return;
            }

            RemoveHistory = true;
        }
    }
    catch (OperationCanceledException e)
    {
        return;
    }
}

private void HistoryForward_Click(object sender, RoutedEventArgs e)
{
    HistoryForward();
}

private void DisableBreadcrumb_Click(object sender, RoutedEventArgs e)
{
    BreadCrumbsEnabled = false;
}

private void EnableBreadCrumb_Click(object sender, RoutedEventArgs e)
{
    BreadCrumbsEnabled = true;
}

private void ChooseClassFromPath(string path)
{
    // Selects the class typed in the path box. If the visible tree lacks it, the deepest visible
    // match shows how many segments exist, and one more segment is taken from the master tree into
    // the visible tree. When no match is found, the closest class is selected and the user is
    // warned.
    var classes = path.Replace("\"", "").Replace(" ", "").Split(">>");
    var found = false;
    var tviClasses = new ConfigTreeViewItem();

    if (VisibleConfigHierarchy.Count > 0)
    {
        found = true;
        tviClasses = VisibleConfigHierarchy[0];
        ConfigItemHelper.IsIncluded(VisibleConfigHierarchy[0], classes, 1, ref found, ref tviClasses);
    }


    if (!found)
    {
        // For configFile>>CfgA>>B with CfgA hidden, the match is the root with one segment, so
        // configFile and CfgA are taken and CfgA is inserted before the full path is selected.
        var validClasses = classes.Take(tviClasses.Path.Replace("\"", "").Replace(" ", "")
            .Split(">>").Count() + 1).ToArray();
        if (InsertFromConfigHierarchyIntoVisible(validClasses))
            ConfigTreeViewControl.SelectTreeViewItem(path);
        else
        {
            ConfigTreeViewControl.SelectTreeViewItem(tviClasses.Path);
            ShowMessage(true, Tools.TORDENEX.Properties.Resources.AppName, "Path not found - selecting closest possible class in the hierarchy.");
        }
    }
    else
    {
        ConfigTreeViewControl.SelectTreeViewItem(path);
    }
}

private void ClassPath_KeyUp(object sender, KeyEventArgs e)
{
    // Enter key
    if (e.Key == Key.Enter)
        if (!VisibleConfigHierarchy.Any())
        {
            // Before the tree has loaded, the typed path is cleared and the user is told to wait.
            if (sender is TextBox tb)
                tb.Clear();
            ShowMessage(true, Tools.TORDENEX.Properties.Resources.AppName, "Please wait for the cache to be loaded");
        }
        else
        {
            ChooseClassFromPath(ClassPathText);
        }
}

private void DataGrid_OnKeyUp(object sender, KeyEventArgs e)
{
    if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
    {
        // Ctrl+C on a grid cell copies the text it displays.
        var cell = e.OriginalSource as DataGridCell;
        if (cell != null)
        {
            var textBlock = cell.Content as TextBlock;
            if (textBlock != null)
            {
                // Copy to clipboard
                Clipboard.SetText(textBlock.Text);
                Clipboard.GetText();
            }
        }
    }
}

private void SelectionClick(object sender, MouseButtonEventArgs e)
{
    if (sender is TextBlock)
    {
        // A click on an item's text is routed by the control it sits in: inside the TreeView it
        // selects a pending change, and inside a ListBox it selects a bookmark. A click on a
        // StackPanel is treated as a pending change.
        var item = VisualTreeHelper.GetParent(sender as DependencyObject);
        while (item is not TreeView && item is not ListBox) item = VisualTreeHelper.GetParent(item);
        if (item is TreeView)
            PendingChanges_SelectedItemChanged(sender, null);
        else
            Bookmarks_OnSelectionChanged(sender, null);
        return;
    }

    if (sender is StackPanel panel)
        PendingChanges_SelectedItemChanged(sender, null);
}

private ObservableCollectionEx<SubClass> GatherSubClasses(Entry basePointer,
    ObservableCollectionEx<ConfigTreeViewItem> childItems)
{
    // Suggests classes that the base chain defines but the item lacks. Each base adds its class
    // entries that are not among childItems, sorted by name. The combined list keeps the first
    // entry of each name, ignoring case, so the nearest base wins, and is sorted again. For a base
    // with X and Y, its own base with x and Z, and an existing child Y, the result is X and Z.
    var subClassesToAdd = new ObservableCollectionEx<SubClass>();
    var nonDistinctsubClasses = new ObservableCollectionEx<SubClass>();
    for (; basePointer != Entry.Zero;
         basePointer = basePointer.FindBase()) // continue till we go get all sub-classes from base class
    {
        int numberLeaves = (int)basePointer.GetEntryCount();
        var tempListInBase = new List<SubClass>();
        for (var i = 0; i < numberLeaves; i++)
        {
            var subRoot = basePointer.GetEntry((ulong)i);
            if (subRoot.GetEntryType() == varType.Class)
            {
                var childName = subRoot.GetName();
                if (childItems
                        .SingleOrDefault(x => x.Name == childName) ==
                    null) // Not a child already - we don't need to display it in our suggeted classes then
                {
                    var treeClasses = StringHelper.CreateClassesList(subRoot, childName);
                    var subClass = new SubClass
                    {
                        Name = childName,
                        Path = SelectedFileName + " >> " + StringHelper.CreateClassPath(treeClasses)
                    };
                    tempListInBase.Add(subClass);
                }
            }
        }

        // Give some structure to order that we add the nodes to help with display
        var sortedSubClasses = new ObservableCollection<SubClass>(tempListInBase.OrderBy(x => x.Name));
        nonDistinctsubClasses.AddRange(sortedSubClasses);
    }

    subClassesToAdd.AddRangeQuiet(nonDistinctsubClasses.DistinctBy(x => x.Name?.ToLower())
        .OrderBy(x => x.Name)); // distinct based on name, to avoid having duplces

    return subClassesToAdd;
}

private ObservableCollectionEx<ConfigTreeViewItem> CreateTree(Entry configPointer, ConfigTreeViewItem parent)
{
    // Builds the child items of configPointer recursively on the calling thread. Each item is its
    // own master, its path is the parent's path extended by its name, and IsItemVisible and
    // IsChildOrItemVisible start false. Suggested subclasses come from each child's base chain
    // minus its own children, and siblings are sorted by name.
    if (!configPointer.HasClassChildren())
        return new ObservableCollectionEx<ConfigTreeViewItem>();

    var childItems = new List<ConfigTreeViewItem>();
    var numberLeaves = (int)configPointer.GetEntryCount();
    for (var i = 0; i < numberLeaves; i++)
    {
        var subRoot = configPointer.GetEntry((ulong)i);
        if (subRoot.GetEntryType() == varType.Class)
        {
            var childName = subRoot.GetName() ?? "";
            var childConfigTreeViewItem = new ConfigTreeViewItem
            {
                Name = childName, Parent = parent, configPointer = subRoot,
                rootConfigPointer = parent.rootConfigPointer, Path = parent.Path + " >> " + childName,
                IsItemVisible = false,
                IsChildOrItemVisible = false
            };
            childConfigTreeViewItem.MasterCTVI = childConfigTreeViewItem;
            childItems.Add(childConfigTreeViewItem);
            var basePointer = subRoot.FindBase();
            var classItems = CreateTree(subRoot, childConfigTreeViewItem);
            childConfigTreeViewItem.Items.AddRange(classItems);
            var subClassesAssociated = GatherSubClasses(basePointer, classItems);
            childConfigTreeViewItem.SubClasses.AddRange(subClassesAssociated);
        }
    }

    var sortedChildItems = new ObservableCollection<ConfigTreeViewItem>(childItems.OrderBy(x => x.Name));
    var configTreeViewItems = new ObservableCollectionEx<ConfigTreeViewItem>();
    configTreeViewItems.AddRangeQuiet(sortedChildItems);
    return configTreeViewItems;
}

private void Grid_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
{
    // check if array -  if so then open custom edit window
    var dataEdited = e?.Row.Item as ClassEditorRow;
    if (dataEdited != null)
        if (dataEdited.Type == "array" || dataEdited.Value.StartsWith("{"))
        {
            var arrayEditWindow = new EditingWindow(this, "Edit Array");
            arrayEditWindow.Loaded += EditingWindow_Loaded;
            arrayEditWindow.ShowInTaskbar = false;
            arrayEditWindow.UpdateDataGridValue(dataEdited.Value);
            arrayEditWindow.Show();
        }
}

private async Task LoadClassVariables(ConfigTreeViewItem ctvi)
{
    if (ctvi.ClassVariables.Count == 0)
    {
        // Both loads start before either is awaited, so they run at the same time.
        var classVarTask = GetClassData(ctvi);
        var inheritanceDataTask = GetInheritanceData(ctvi);
        ctvi.ClassVariables = await classVarTask;
        ctvi.InheritanceItems = await inheritanceDataTask;
    }
}

private void UpdateClassVariable(ConfigTreeViewItem ctvi, string[] fields)
{
    // Applies one batch line, whose fields are kind, class path, name and value. A new name is
    // added at the top, with its type guessed from the value. An existing row with the same value,
    // ignoring case, is left as it is. Otherwise the row is updated and moved up at level 0. The
    // edit is then recorded for inheriting classes and in PendingChanges.
    if (fields[2] != null)
    {
        var variableValue = new ChangedVariable();
        var classEditorItem = ctvi.ClassVariables.Where(x => x.Name == fields[2]).SingleOrDefault();
        if (classEditorItem == null)
        {
            variableValue = new ChangedVariable
                { Name = fields[2], Value = fields[3], OriginalValue = fields[3] };
            var newClassItem = new ClassEditorRow
            {
                Name = fields[2], Value = fields[3], Edited = true, Level = "0", OriginalLevel = "0",
                OriginalValue = fields[3], IsAdded = true
            };
            newClassItem.Type = StringHelper.DetermineValueType(fields[3]);
            ctvi.ClassVariables.Insert(0, newClassItem);
        }
        else
        {
            if (string.Equals(fields[3], classEditorItem.Value, StringComparison.InvariantCultureIgnoreCase)) return;
            variableValue = new ChangedVariable
                { Name = fields[2], Value = fields[3], OriginalValue = classEditorItem.Value };
            classEditorItem.Value = fields[3];
            classEditorItem.Edited = true;
            var rowIndex = ctvi.ClassVariables.IndexOf(classEditorItem);
            if (classEditorItem.Level != "0")
            {
                classEditorItem.Level = "0";
                ctvi.ClassVariables.Move(rowIndex, 0);
            }
        }

        var ecv = ExtendedChangedVariables.SingleOrDefault(x =>
            x.variableName == variableValue.Name && x.classPath == ctvi.Path);
        if (ecv == null)
        {
            ExtendedChangedVariables.Add(new ExtendedChangedVariable
            {
                variableName = variableValue.Name, variableValue = variableValue.Value, changedClass = ctvi,
                classPath = ctvi.Path, level = "0"
            });
        }
        else
        {
            ecv.variableValue = variableValue.Value;
        }

        InsertIntoPendingChanges(variableValue, ctvi.Path);
    }
}

private async void ImportBatchChanges()
{
    // Read csv file content
    if (!string.IsNullOrEmpty(BatchImportFile))
    {
        // Reads a CSV file that has a header line. Lines with fewer than four fields are skipped,
        // and the rest are grouped by their raw class path field.
        using var reader = File.OpenText(BatchImportFile);
        reader.ReadLine();
        var allClassChanges = new Dictionary<string, List<string[]>>();
        while (!reader.EndOfStream)
        {
            var line = reader.ReadLine();
            var fields = StringHelper.CreateFields(line);
            if (fields == null || fields.Length < 4)
                continue;

            if (allClassChanges.TryGetValue(fields[1], out var existingFields))
                existingFields.Add(fields);
            else
                allClassChanges.TryAdd(fields[1], new List<string[]> { fields });
        }

        var invalidClassEntries = new List<string>();
        foreach (var allFields in allClassChanges.Values)
        {
            // We are guaranteed at least one item in allFields as that's how we filled our dictionary values
            allFields.Reverse();

            // Each reversed group is applied from its last line to its first. A path that does not
            // resolve, unless its first segment is empty, ends the whole import here, before the
            // refilter and report below.
            var classPath = allFields[0][1].Replace("\"", "").Replace(" ", "").Split(">>");

            var foundItem = ConfigHierarchy[0];
            var found = true;
            ConfigItemHelper.IsIncluded(ConfigHierarchy[0], classPath, 1, ref found, ref foundItem);
            if (!found && classPath[0] != "") return;

            // Add class variables
            await LoadClassVariables(foundItem);

            foreach (var fields in allFields)
                if (string.IsNullOrEmpty(fields[0]))
                    UpdateClassVariable(foundItem, fields);
                else
                    AddNewClass(foundItem, fields, invalidClassEntries);
        }

        // One refilter after all lines shows the added classes, and rejected base paths are
        // reported together.
        var filterText = ConfigTreeViewControl.FilterText ?? "";
        ApplyFilter(node => node.Name.Contains(filterText, StringComparison.InvariantCultureIgnoreCase), false);

        if (!invalidClassEntries.IsEmpty()) ShowInvalidEntries(invalidClassEntries);
    }
}

private void ShowInvalidEntries(List<string> invalidEntries)
{
    var entriesString = string.Join("\n", invalidEntries);
    entriesString = "Some entries were not imported because their base class path is invalid:\n" + entriesString;
    Log.Warn("Config Patch Builder", entriesString);
    ShowMessage(true, Tools.TORDENEX.Properties.Resources.AppName, entriesString);
}

private void BatchImport_Click(object sender, RoutedEventArgs e)
{
    // Batch import depends on the licence check made at start-up.
    if (!PremiumTORDENEX)
    {
        PremiumFeaturesNotAllowed();
        return;
    }

    var openFileDialog = new OpenFileDialog
    {
        Title = "Select File",
        Filter = "All CSV files (*.csv)|*.csv",
        InitialDirectory = IsValid ? Path.GetDirectoryName(SelectedFile) : null,
        RestoreDirectory = true
    };

    if (openFileDialog.ShowDialog() == true)
    {
        BatchImportFile = openFileDialog.FileName;
        ImportBatchChanges();
    }
}

private void ExportButton_Click(object sender, RoutedEventArgs e)
{
    // Needs a loaded cache and the export window built by LoadBatchFilterWindow. The window is
    // centred like the other dialogs, reset to one empty filter entry and given the root entry
    // before it is shown.
    if (ConfigHierarchy.IsEmpty())
    {
        ShowMessage(true, Tools.TORDENEX.Properties.Resources.AppName, "No config cache loaded.");
        return;
    }

    bWindow.Top = Top + Height / 2 - 100 + 25;
    bWindow.Left = Left + Width / 2 - bWindow.Width / 2 + 25;
    bWindow.EntriesStackPanel.Children.Clear();
    bWindow.EntriesStackPanel.Children.Add(new BatchFilterEntry());
    bWindow.RootConfigPointer = ConfigHierarchy[0].rootConfigPointer;
    bWindow.Show();
}

public void PremiumFeaturesNotAllowed()
{
    // Button index 1 matches DialogResult.OK; here it is the Contact Support button, which opens
    // the support page.
    if (ShowQuestion(false, Tools.TORDENEX.Properties.Resources.AppName,
            Tools.TORDENEX.Properties.Resources.BatchExportNotAccessible,
            "", "OK,Contact Support") == (int)System.Windows.Forms.DialogResult.OK)
        //Contact Support
        OpenLink("https://support.example/support");
}

private static void OpenLink(string link)
{
    // Shell execution lets the system open the link with its default handler. A start failure is
    // logged instead of thrown.
    try
    {
        Log.Info("Config Patch Builder", $"Opening hyperlink {link}");
        if (string.IsNullOrWhiteSpace(link))
        {
            Log.Error("Config Patch Builder", Tools.TORDENEX.Properties.Resources.LinkIsNull);
            return;
        }

        using (var process = new Process())
        {
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = link;
            process.Start();
        }
    }
    catch (Win32Exception exception)
    {
        Log.Error("Config Patch Builder", exception, Tools.TORDENEX.Properties.Resources.LinkFailed);
    }
}
private void BatchExport_Click(object sender, RoutedEventArgs e)
{
    // Resets and shows the export window without checking for a loaded cache or setting the root
    // entry.
    bWindow.Top = Top + Height / 2 - 100 + 25;
    bWindow.Left = Left + Width / 2 - bWindow.Width / 2 + 25;
    bWindow.EntriesStackPanel.Children.Clear();
    bWindow.EntriesStackPanel.Children.Add(new BatchFilterEntry());
    bWindow.Show();
}

private void OnMouseDown(object sender, MouseButtonEventArgs e)
{
    // Initialize batchFilter window when MainWindow is being used
    if (batchWindowLoaded == false)
    {
        batchWindowLoaded = true;
        LoadBatchFilterWindow();
    }
}

private void LoadBatchFilterWindow()
{
    // Calling Show and then Hide creates the window and runs its Loaded placement, while keeping
    // it hidden until an export shows it.
    bWindow = new BatchFilterWindow(this, "Export");
    bWindow.Loaded += BatchFilterWindow_Loaded;
    bWindow.ShowInTaskbar = false;
    bWindow.PremiumFeature = PremiumTORDENEX;
    bWindow.Show();
    bWindow.Hide();
}

private bool InsertFromConfigHierarchyIntoVisible(string[] newClasses)
{
    // Puts a class that the filter hid back into the visible tree. The node is found in the master
    // tree, and the same path is then looked up in the visible tree, which stops at the deepest
    // visible ancestor. The master node itself is inserted there, at the index that
    // FindIndexOfConfigTreeViewItem gives for its name. Returns false when the master tree lacks
    // the path or nothing is visible.
    var newNode = ConfigHierarchy[0];
    var found = true;
    ConfigItemHelper.IsIncluded(ConfigHierarchy[0], newClasses, 1, ref found, ref newNode);
    if (found)
    {
        if (VisibleConfigHierarchy.Count < 1) return false;
        var parent = VisibleConfigHierarchy[0];
        found = true;
        ConfigItemHelper.IsIncluded(VisibleConfigHierarchy[0], newClasses, 1, ref found, ref parent);

        var index = parent.Items.FindIndexOfConfigTreeViewItem(newNode.Name);
        parent.Items.Insert(index, newNode);
        return true;
    }

    return false;
}

public List<ConfigTreeViewItem> GetAncestors(string[] classes)
{
    // Collects the visible items along the path. If the walk stops short, the first missing class
    // is inserted from the master tree and the walk runs again, so one call adds at most one
    // missing level.
    var ancestors = new List<ConfigTreeViewItem>();
    GetAncestorsRecursive(VisibleConfigHierarchy, classes, 0, ref ancestors);
    if (ancestors.Count < classes.Length)
    {
        var allClasses = classes.Take(ancestors.Count + 1).ToArray();
        InsertFromConfigHierarchyIntoVisible(allClasses);
        ancestors = new List<ConfigTreeViewItem>();
        _ = GetAncestorsRecursive(VisibleConfigHierarchy, classes, 0, ref ancestors);
    }

    return ancestors;
}

public bool GetAncestorsRecursive(ObservableCollectionEx<ConfigTreeViewItem> items, string[] classes, int level,
    ref List<ConfigTreeViewItem> ancestors)
{
    // Scan through our tree to get the parents, to set IDChildOrVisible as true for
    // their view purposes and filtering
    foreach (var item in items)
    {
        // An item whose name matches the last segment ends the search at any depth. An item that
        // matches the segment for this level is added, and its children are searched one level
        // down. The nested result is ignored, so the loop goes on through the siblings. For
        // configFile, CfgA and B, the items configFile, CfgA and B are added in that order.
        if (string.Equals(item.Name, classes[classes.Length - 1], StringComparison.InvariantCultureIgnoreCase))
        {
            ancestors.Add(item);
            return true;
        }

        if (string.Equals(item.Name, classes[level], StringComparison.InvariantCultureIgnoreCase))
        {
            ancestors.Add(item);
            _ = GetAncestorsRecursive(item.Items, classes, level + 1, ref ancestors);
        }
    }

    return false;
}

public void SetExpandedOnMasterConfig(string path, bool expanded)
{
    // Expand each class for its future expanded state when search is changed
    var ctviResult = new ConfigTreeViewItem();
    var found = true;
    ConfigItemHelper.IsIncluded(ConfigHierarchy[0], path.Replace(" ", "").Split(">>"), 1, ref found, ref ctviResult);
    if (found)
        ctviResult.IsExpanded = expanded;
}

private void Settings_Enter(object sender, KeyEventArgs e)
{
    // Enter
    if (e.Key == Key.Enter)
    {
        // Enter in a settings box copies both folders into appSettings and saves them.
        appSettings.DefaultAddonLocation = DefaultAddonLocation;
        appSettings.VBSInstallationDirectory = VBSInstallationDirectory;
        SaveSettings();
    }
}

private void DefaultAddonLocationRevert_Click(object sender, RoutedEventArgs e)
{
    // Assigning through the property also updates appSettings, and the next SaveSettings writes
    // the value.
    DefaultAddonLocation = PathProvider.GetBasePath(false) + Tools.TORDENEX.Properties.Resources.DefaultAddonLocation;
}

private void VBSInstallationDirectoryRevert_Click(object sender, RoutedEventArgs e)
{
    VBSInstallationDirectory = DefaultVBSInstallationDirectory;
}
#endregion

#region Delete Changes


private void DeleteChange_Click(object sender, MouseButtonEventArgs e)
{
    // The trash icon sits inside the pending list, so its TreeView is found by climbing visual
    // parents and passed on as the sender.
    var deleteButton = sender as DependencyObject;
    if (deleteButton != null)
    {
        var item = VisualTreeHelper.GetParent(deleteButton);
        while (item is not TreeView) item = VisualTreeHelper.GetParent(item);
        DeleteChangeTrashbin(item);
        return;
    }
}
#endregion
}
