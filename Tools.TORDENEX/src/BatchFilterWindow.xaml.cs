/*
 * Exports config changes as a CSV batch file, or hands PBO and config-patch export to the owning
 * MainWindow. The CSV rows come from one of two sources. One is the owner's PendingChanges. The
 * other is AllConfigChanges, a flat list with one entry per class, which a background thread
 * builds from RootConfigPointer when the window is activated. Each filter row gives a list of
 * conditions that narrow the changes one after another. The results of all rows are concatenated,
 * then grouped by class path and merged. The filtering runs in a Task on cloned changes, and
 * WriteCSVFile then returns to the UI thread to write the file and restore the controls.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assimp.ConfigParsing;
using Tools.ModelExchanger.Plugins.Common;
using Tools.Logging;
using System.Globalization;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Shapes;
using System.Security.AccessControl;
using Newtonsoft.Json.Linq;
using Tools.TORDENEX.Helpers;

namespace Tools.TORDENEX {
    /// <summary>
    /// Interaction logic for BatchFilterWindow.xaml
    /// </summary>
    public partial class BatchFilterWindow : Window, INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name so XAML bindings on this window, which is its
        /// own DataContext, refresh.
        /// </summary>
        private void NotifyPropertyChanged(String property) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Gates CSV export, full-cache mode and filters; the click handlers below check it before
        /// acting.
        /// </summary>
        private bool _premiumFeature = false;
        /// <summary>
        /// Stays false until the first Activated event ends, so the cache build only starts on a
        /// later activation.
        /// </summary>
        private bool WindowLoaded = false;
        private bool _valuesLoaded = false;
        private bool _useFilters = false;
        /// <summary>
        /// Flat cache of every class reached from RootConfigPointer, in pre-order, each with its
        /// own and inherited variables. It is filled only while it is empty.
        /// </summary>
        public List<PendingChange> AllConfigChanges = new List<PendingChange>();
        
        /// <summary>
        /// Root entry that CreateValueList walks. The owner sets it before the window is activated
        /// again.
        /// </summary>
        public Entry RootConfigPointer = Entry.Zero;
        public BatchFilterWindow(Window owner, string title) {
            Title = title;
            InitializeComponent();
            Owner = owner;
            DataContext = this;

            // Runs after InitializeComponent because FilterChildren exists only then. UseFilters
            // starts false, so the filter controls start disabled.
            EnableDisableChildren(FilterChildren, UseFilters);
        }

        public bool PremiumFeature {
            set {
                _premiumFeature = value;
                NotifyPropertyChanged("PremiumFeature");
            }
            get {
                return _premiumFeature;
            }
        }

        public bool ValuesLoaded {
            set {
                if (_valuesLoaded != value) {
                    _valuesLoaded = value;
                    NotifyPropertyChanged("ValuesLoaded");

                    // Called with true on any change, even a change to false. Export buttons
                    // therefore become usable once the background load finishes.
                    EnableDisableExportButtons(true);
                }
            }
            get {
                return _valuesLoaded;
            }
        }

        /// <summary>
        /// When true, full-cache export overlays the owner's pending edits onto the cached values
        /// before filtering.
        /// </summary>
        private bool _includePendingChanges = true;
        public bool IncludePendingChanges {
            set {
                if (_includePendingChanges != value) {
                    _includePendingChanges = value;
                    NotifyPropertyChanged("IncludePendingChanges");
                }
            }
            get {
                return _includePendingChanges;
            }
        }

        public bool UseFilters {
            set {
                if (_useFilters != value) {
                    _useFilters = value;
                    NotifyPropertyChanged("UseFilters");

                    // Cascades the flag to every control under FilterChildren, so the filter rows
                    // can only be edited while filters are on.
                    EnableDisableChildren(FilterChildren, UseFilters);
                }
            }
            get {
                return _useFilters;
            }
        }

        /// <summary>
        /// Lets the window be dragged by a left press anywhere that no control handles first.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void AddNewFilter_Click(object sender, RoutedEventArgs e) {
            // Each new row later supplies one AND-list of conditions to CreateOperationLists.
            EntriesStackPanel.Children.Add(new BatchFilterEntry());
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            // A visible progress bar means an export task is still running. Closing is refused
            // then, but only when the owner is a MainWindow to show the message.
            if(ProcessBar.Visibility == Visibility.Visible) {
                if(Owner is MainWindow mainWindow) {
                    mainWindow.ShowMessage(false, Properties.Resources.AppName, "Exporting is in progress. Please wait until the process finishes.");
                    return;
                }
            }

            // Until the cache load has finished the window cannot be closed.
            if(!ValuesLoaded) {
                return;
            }
            
            // Hides rather than closes, so AllConfigChanges and the filter rows survive for the
            // next time the window is shown.
            Hide();
        }

        /// <summary>
        /// Flattens changes into CSV rows. An added class first gives a "C" row: the first part of
        /// its path goes to ConfigPath, the second part to Name, and its base class path to Value.
        /// Every changed variable then gives a row holding the full path, name and value, with
        /// EntryType left at the default of BatchExportClass.
        /// </summary>
        List<BatchExportClass> ProcessClassChanges(IEnumerable<PendingChange> pendingChanges) {
            List<BatchExportClass> listChanges = new List<BatchExportClass>();

            // With no changes the list is empty and the CSV gets only its header line.
            if(pendingChanges.Count() < 1) {
                return listChanges;
            }

            foreach(PendingChange pendingChange in pendingChanges) {
                if(pendingChange.AddedClass) {//If class was added and has no vars
                    string[] pathSplit = StringHelper.SplitAt(pendingChange.Path, ">>");

                    listChanges.Add(new BatchExportClass() {
                        EntryType = "C",
                        ConfigPath = pathSplit[0],
                        Name = pathSplit[1],
                        Value = pendingChange.BaseClassPath
                    });
                }
                // Runs for added classes too, so an added class with variables gives its "C" row
                // followed by its variable rows.
                foreach(ChangedVariable changedVariable in pendingChange.ChangedVariables) {
                    listChanges.Add(new BatchExportClass() {
                        ConfigPath = pendingChange.Path,
                        Name = changedVariable.Name,
                        Value = changedVariable.Value
                    });
                }
            }

            return listChanges; 
        }

        /// <summary>
        /// Changes-only export with filters. A change that matches several filter rows is collected
        /// once per row; grouping by Path then folds the copies into one entry.
        /// </summary>
        private void BatchExportFilteredPendingChanges() {
            ObservableCollectionEx<PendingChange> changesToSave = new ObservableCollectionEx<PendingChange>();
            ObservableCollectionEx<PendingChange> filteredChanges = new ObservableCollectionEx<PendingChange>();

            if (Owner is MainWindow mainWindow) {

                // Disables the buttons and shows the progress bar before the task starts.
                // WriteCSVFile reverses both on every path.
                EnableDisableExportButtons(false);
                ProcessBar.Visibility = Visibility.Visible;

                // Built here because it reads the filter row controls, which only the UI thread
                // may touch.
                List<List<Tuple<int, int, string>>> operationList = CreateOperationLists();
                // Cloned here on the UI thread, which owns PendingChanges, before the task reads
                // them.
                IEnumerable<PendingChange> changesCopy = mainWindow.PendingChanges.Select(x => (PendingChange)x.Clone()).ToList();
                Task.Run(() => {
                    List<PendingChange> listChanges = new List<PendingChange>(changesCopy);

                    foreach (List<Tuple<int, int, string>> tuples in operationList) {
                        // Rows are ORed by concatenation. With no filter rows nothing is collected
                        // and the CSV holds only its header.
                        filteredChanges.AddRange(UseFilterConditions(tuples, listChanges));
                    }
                    foreach (var classGroup in filteredChanges.GroupBy(x => x.Path)) {
                        changesToSave.Add(MergeChanges(classGroup));
                    }
                }).ContinueWith((task) => {
                    // task.Exception is null on success. On a fault it carries the error into
                    // WriteCSVFile, which reports it and writes no file.
                    WriteCSVFile(changesToSave, task.Exception);
                });
            }
        }

        /// <summary>
        /// Runs on the UI thread with no task and no progress bar; WriteCSVFile still queues the
        /// write through the dispatcher.
        /// </summary>
        private void BatchExportAllPendingChanges() {
            if(Owner is MainWindow mainWindow) {
                // Clones every pending change, unfiltered and unmerged, so the export reads copies
                // and not the live collection.
                ObservableCollection<PendingChange> changesToSave = new ObservableCollection<PendingChange>(mainWindow.PendingChanges.Select(x => (PendingChange)x.Clone()).ToList());

                WriteCSVFile(changesToSave);
            }
        }

        /// <summary>
        /// Marshals to the UI thread, because callers run on worker tasks and this code touches
        /// controls and shows dialogs. Every path must hide the progress bar and re-enable the
        /// buttons; otherwise the window cannot be closed. A fault of the task that gathered the
        /// changes is shown and no file is written.
        /// </summary>
        private void WriteCSVFile(ObservableCollection<PendingChange> changesToSave, Exception? fault = null) {
            // BeginInvoke queues the work and returns at once, so the caller, task continuation or
            // click handler, never waits for the file or dialogs.
            Application.Current.Dispatcher.BeginInvoke(() => {
                if (Owner is MainWindow mainWindow) {

                    if (fault != null) {
                        mainWindow.ShowMessage(true, Properties.Resources.AppName, "Export failed: " + fault.GetBaseException().Message);
                        ProcessBar.Visibility = Visibility.Hidden;
                        EnableDisableExportButtons(true);
                        return;
                    }

                    // Checked before writing. A missing folder gives an error message and restores
                    // the controls, with no file written.
                    if (!Directory.Exists(mainWindow.DefaultAddonLocation)) {
                        mainWindow.ShowMessage(true, Properties.Resources.AppName,
                            "Path of Default Addon Location does not exist.\nPlease adjust it accordingly in Settings to continue.");
                        ProcessBar.Visibility = Visibility.Hidden;
                        EnableDisableExportButtons(true);
                        return;
                    }

                    // Every export goes to a BatchExport subfolder of the add-on location.
                    // CreateDirectory does nothing if the folder already exists.
                    string exportPath = mainWindow.DefaultAddonLocation + "\\BatchExport";

                    Directory.CreateDirectory(exportPath);

                    // Names the file from local time to the second. A second export in the same
                    // second opens the same path, and StreamWriter overwrites it.
                    using (StreamWriter sw = new StreamWriter(exportPath +
                        "\\Batch_" +
                        DateTime.Now.ToString("yyyyMMddHHmmss") +
                        ".csv")) {

                        // Header matching the four BatchExportClass fields written on each row
                        // below.
                        sw.WriteLine("EntryType,ConfigPath,Name,Value");

                        foreach (BatchExportClass bec in ProcessClassChanges(changesToSave)) {
                            // Fields are joined with commas as they stand, with no quoting.
                            sw.WriteLine(string.Format("{0},{1},{2},{3}", bec.EntryType, bec.ConfigPath, bec.Name, bec.Value));
                        }

                        sw.Flush();
                    }

                    // The question lists the button captions as one comma-separated string; a
                    // result of 1 opens the export folder in Explorer.
                    int result = mainWindow.ShowQuestion(false, Properties.Resources.AppName, Properties.Resources.SuccessfulExport, "", "OK,Open Batch Export Folder");

                    if (result == 1) {
                        if(Directory.Exists(exportPath)) {
                            Process.Start("explorer.exe", exportPath);
                        }
                    }
                }
                
                // Reached after a successful write, and also when the owner is not a MainWindow,
                // so the controls are always restored.
                ProcessBar.Visibility = Visibility.Hidden;
                EnableDisableExportButtons(true);

            });
        }

        /// <summary>
        /// Returns one condition list per filter row, in panel order. The foreach casts each child
        /// to BatchFilterEntry, so the panel is expected to hold only those rows.
        /// </summary>
        List<List<Tuple<int, int, string>>> CreateOperationLists() {
            List<List<Tuple<int, int, string>>> lists = new List<List<Tuple<int, int, string>>>();

            foreach (BatchFilterEntry child in EntriesStackPanel.Children) { 
                lists.Add(child.CreateOneOperationList());
            }

            return lists;
        }

        /// <summary>
        /// Full-cache export. It starts from clones of AllConfigChanges, can overlay pending edits,
        /// filters, then merges by path, all inside a Task.
        /// </summary>
        private void FullCacheBatchExport() {
            ObservableCollectionEx<PendingChange> filteredChanges = new ObservableCollectionEx<PendingChange>();
            ObservableCollectionEx<PendingChange> changesToSave = new ObservableCollectionEx<PendingChange>();

            if (Owner is MainWindow mainWindow) {
                EnableDisableExportButtons(false);
                ProcessBar.Visibility = Visibility.Visible;

                List<List<Tuple<int, int, string>>> operationList = CreateOperationLists();
                // This Select is lazy, so the cache entries are cloned on the worker thread when
                // the List below enumerates it. Any later edit to those clones leaves the cache
                // alone.
                IEnumerable<PendingChange> changesCopy = AllConfigChanges.Select(x => (PendingChange)x.Clone());
                // Materialized here on the UI thread, unlike the cache copy, because
                // PendingChanges belongs to the owner window.
                List<PendingChange> listPendingChanges = mainWindow.PendingChanges.Select(x => (PendingChange)x.Clone()).ToList();

                //Without filters, all changes are exported
                bool useFilters = UseFilters;

                // UseFilters is read above, on the UI thread, into a local; IncludePendingChanges
                // is read inside the task.
                Task.Run(() => {
                    List<PendingChange> listChanges = new List<PendingChange>(changesCopy);

                    // Done before filtering so the conditions test the pending values and not the
                    // cached ones.
                    if (IncludePendingChanges) {
                        CombinePendingChanges(listChanges, listPendingChanges);
                    }

                    // Filter rows run even when filters are off. Their results then duplicate
                    // entries that are added again below, and the grouping merges them.
                    foreach (List<Tuple<int, int, string>> tuples in operationList) {
                        filteredChanges.AddRange(UseFilterConditions(tuples, listChanges));
                    }

                    // With filters off, every cached class is exported, whatever the rows matched.
                    if(!useFilters) {
                        filteredChanges.AddRange(listChanges);
                    }

                    // Each group becomes one entry. For example, two copies of the same path, one
                    // holding {a=1,b=2} and one holding {a=1,c=3}, merge into {a=1,b=2,c=3}.
                    foreach (var classGroup in filteredChanges.GroupBy(x => x.Path)) {
                        changesToSave.Add(MergeChanges(classGroup));
                    }
                }).ContinueWith((task) => {
                    WriteCSVFile(changesToSave, task.Exception);
                });
            }
        }

        /// <summary>
        /// Folds all entries that share a path into a new PendingChange. It copies Path, AddedClass
        /// and BaseClassPath from the first entry only.
        /// </summary>
        private PendingChange MergeChanges(IGrouping<string, PendingChange> classGroup) {
            PendingChange mergedChanges = new PendingChange() {
                Path = classGroup.ElementAt(0).Path,
                AddedClass = classGroup.ElementAt(0).AddedClass,
                BaseClassPath = classGroup.ElementAt(0).BaseClassPath
            };

            // Entries and their variables are visited in order, and only the first variable seen
            // for each name is kept. In a cache entry the class's own value comes before inherited
            // ones.
            foreach (PendingChange changes in classGroup) {
                foreach (ChangedVariable changedVariable in changes.ChangedVariables) {
                    // Because a name is added only when absent, the merged list never holds
                    // duplicates, so SingleOrDefault cannot throw here.
                    if (mergedChanges.ChangedVariables.SingleOrDefault(x => x.Name == changedVariable.Name) == null) {
                        // New ChangedVariable objects copy only Name and Value;
                        // ParentPendingChange is left unset on the merged copies.
                        mergedChanges.ChangedVariables.Add(new ChangedVariable() {
                            Name = changedVariable.Name,
                            Value = changedVariable.Value
                        });
                    }
                }
            }

            return mergedChanges;
        }

        /// <summary>
        /// Applies one filter row. Each condition narrows the list left by the previous one, so the
        /// conditions in a row are ANDed. A row with no conditions returns every change.
        /// </summary>
        private ObservableCollectionEx<PendingChange> UseFilterConditions(
            List<Tuple<int, int, string>> filterList, List<PendingChange> bagChanges) {

            ObservableCollectionEx<PendingChange> filteredChanges = new ObservableCollectionEx<PendingChange>();

            // Only the reference is copied at first. ApplyFilterCondition builds a new list each
            // time and does not modify the list it receives.
            List<PendingChange> bagCopy = bagChanges;
            foreach (Tuple<int, int, string> filter in filterList) {
                bagCopy = ApplyFilterCondition(filter, bagCopy);
            }

            filteredChanges.AddRange(bagCopy);

            return filteredChanges;
        }

        /// <summary>
        /// Returns a new list with only the changes that pass one condition. Path conditions keep a
        /// change whole. Variable conditions keep a reduced clone, so later conditions in the same
        /// row see only the surviving variables.
        /// </summary>
        private List<PendingChange> ApplyFilterCondition(Tuple<int, int, string> condition, List<PendingChange> bagChanges) {
            //First value is the FilterIndex
            //Second value is the OperationIndex
            //Third value is the OperationText
            List<PendingChange> filtered = new List<PendingChange>();
            
            switch (condition.Item1) {
                //Path Class
                case 0:
                    for (int i = 0; i < bagChanges.Count; i++) {
                        PendingChange change = bagChanges.ElementAt(i);
                        // Spaces are stripped before splitting on ">>", leaving the last class
                        // name. For example, "configFile >> CfgVehicles >> Car" becomes "Car". A
                        // null path compares as "".
                        string path = change.Path == null ? "" : change.Path.Replace(" ","")
                            .Split(">>", StringSplitOptions.None).Last();

                        if(MeetsCondition(path, condition.Item2, condition.Item3)) {
                            filtered.Add(change);
                        }
                    }

                    break;
                //Path Class Full
                case 1:
                    for (int i = 0; i < bagChanges.Count; i++) {
                        PendingChange change = bagChanges.ElementAt(i);
                        // Compares the full path with its " >> " separators and spaces intact, so
                        // the operation text must use the same form.
                        string path = change.Path == null ? "" : change.Path;

                        if (MeetsCondition(path, condition.Item2, condition.Item3)) {
                            filtered.Add(change);
                        }
                    }

                    break;
                //Variable Name
                case 2:
                    for (int i = 0; i < bagChanges.Count; i++) {
                        PendingChange change = bagChanges.ElementAt(i);
                        // The clone keeps only the variables whose names pass, and the change
                        // survives only if at least one does.
                        PendingChange checkedVariables = CheckVariableNames(change, condition.Item2, condition.Item3);

                        // A class with no matching variables drops out of this row entirely.
                        if(checkedVariables.ChangedVariables.Count > 0) {
                            filtered.Add(checkedVariables);
                        }
                    }

                    break;
                //Variable Value
                case 3:
                    for (int i = 0; i < bagChanges.Count; i++) {
                        PendingChange change = bagChanges.ElementAt(i);
                        PendingChange checkedVariables = CheckVariableValues(change, condition.Item2, condition.Item3);

                        if(checkedVariables.ChangedVariables.Count > 0) {
                            filtered.Add(checkedVariables);
                        }
                    }

                    break;
                // An unknown filter index returns an empty list, which empties the rest of the
                // row.
                default:
                    //Unknown Filter Index
                    break;
            }

            return filtered;
        }

        /// <summary>
        /// Removes from a clone every variable whose value fails the condition.
        /// </summary>
        private PendingChange CheckVariableValues(PendingChange pc, int operationIndex, string operationText) {
            PendingChange pcChecked = (PendingChange)pc.Clone();

            // Walks backwards so each removal shifts only items already visited.
            for (int i = pcChecked.ChangedVariables.Count - 1; i >= 0; i--) {
                ChangedVariable changedVariable = pcChecked.ChangedVariables[i];
                if (!MeetsCondition(changedVariable.Value, operationIndex, operationText)) {
                    pcChecked.ChangedVariables.Remove(changedVariable);
                }
            }

            return pcChecked;
        }

        /// <summary>
        /// Same as CheckVariableValues, but tests the variable names.
        /// </summary>
        private PendingChange CheckVariableNames(PendingChange pc, int operationIndex, string operationText) {
            PendingChange pcChecked = (PendingChange)pc.Clone();

            for (int i = pcChecked.ChangedVariables.Count - 1; i >= 0; i--) {
                ChangedVariable changedVariable = pcChecked.ChangedVariables[i];
                if (!MeetsCondition(changedVariable.Name, operationIndex, operationText)) {
                    pcChecked.ChangedVariables.Remove(changedVariable);
                }
            }
            return pcChecked;
        }

        /// <summary>
        /// Operations 0 to 3 compare text, ignoring case. Operations 4 and 5 compare numbers. Any
        /// other index fails.
        /// </summary>
        private bool MeetsCondition(string value, int operationIndex, string operationText) {

            double valueReal = 0;
            double operationReal = 0;
            switch (operationIndex) {
                //Equal
                case 0:
                    // Pure text comparison, so "10" and "10.0" are not equal, though both pass
                    // numeric filters alike.
                    return string.Equals(value, operationText, StringComparison.InvariantCultureIgnoreCase);
                //Not equal
                case 1:
                    return !string.Equals(value, operationText, StringComparison.InvariantCultureIgnoreCase);
                //Contains
                case 2:
                    // The value must not be null; the callers pass "" for a null path, and the
                    // values they build are never null.
                    return value.Contains(operationText, StringComparison.InvariantCultureIgnoreCase);
                //Does not contain
                case 3:
                    return !value.Contains(operationText, StringComparison.InvariantCultureIgnoreCase);
                //Greater than
                case 4:
                    // Both sides must parse with double.TryParse, invariant as values are
                    // written. If either is not a number, greater-than and less-than both return
                    // false, so text values never pass a numeric filter.
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out valueReal) &&
                        double.TryParse(operationText, NumberStyles.Float, CultureInfo.InvariantCulture, out operationReal)) {
                        if (valueReal > operationReal) {
                            return true;
                        }
                        //Not greater than number
                        return false;
                    }
                    //Not a number
                    return false;
                //Less than
                case 5:
                    // NumberStyles.Float accepts exponents and signs. For example, a value of
                    // "1e3" is parsed as 1000, so it passes a "less than 2000" filter.
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out valueReal) &&
                        double.TryParse(operationText, NumberStyles.Float, CultureInfo.InvariantCulture, out operationReal)) {
                        if (valueReal < operationReal) {
                            return true;
                        }
                        //Not less than number
                        return false;
                    }
                    //Not a number
                    return false;
                default:
                    //Unknown operation index
                    return false;
            }
        }

        /// <summary>
        /// Overlays the source's variables onto the target. A name the target already has gets the
        /// source's value; a new name is appended.
        /// </summary>
        private void UpdateVariablesInChange(PendingChange source, PendingChange target) {
            foreach (ChangedVariable sourceChangedVariable in source.ChangedVariables) {
                // A name can be held twice, own and inherited through FindBase. The first is the
                // nearest value, the one MergeChanges keeps, so it takes the pending value.
                ChangedVariable? targetMatch = target.ChangedVariables.FirstOrDefault(
                    x => x.Name == sourceChangedVariable.Name);
                if (targetMatch != null) {
                    targetMatch.Value = sourceChangedVariable.Value;
                    continue;
                }
                // Appends the source's own object, not a copy, so it keeps the ParentPendingChange
                // it had.
                target.ChangedVariables.Add(sourceChangedVariable);
            }
        }

        /// <summary>
        /// Merges pending edits into the cache clones by exact Path. A path the cache lacks, such
        /// as an added class, is appended as a new entry.
        /// </summary>
        private void CombinePendingChanges(List<PendingChange> allChanges, List<PendingChange> pendingChanges) {
            foreach (PendingChange pendingChange in pendingChanges) {
                // SingleOrDefault throws if two cached entries share the path. The task then
                // faults and WriteCSVFile reports the export as failed.
                PendingChange? allChangesMatch = allChanges.SingleOrDefault(x => x.Path == pendingChange.Path);
                if (allChangesMatch != null) {
                    //If match is found
                    UpdateVariablesInChange(pendingChange, allChangesMatch);
                    continue;
                }
                allChanges.Add(pendingChange);
            }
        }

        private void OnActivated(object sender, EventArgs e) {
            // Builds the cache only on an activation after the first, and only while the list is
            // empty.
            if (WindowLoaded && AllConfigChanges.IsEmpty()) {
                Cursor = Cursors.Wait;
                ProcessBar.Visibility = Visibility.Visible;
                // A foreground Thread, so the process does not exit before the walk ends. The
                // dispatcher call then sets ValuesLoaded on the UI thread, which enables the
                // export buttons and closing.
                Thread createThread = new Thread(() => {
                    CreateValueList(RootConfigPointer, "configFile");

                    Application.Current.Dispatcher.BeginInvoke(() => {
                        ValuesLoaded = true;
                        ProcessBar.Visibility = Visibility.Hidden;
                        Cursor = Cursors.Arrow;
                    });
                });
                createThread.Start();
            }

            // Set after the check, so the activation that happens when the window is first shown
            // starts no load.
            WindowLoaded = true;
        }

        /// <summary>
        /// Converts one non-class entry into a ChangedVariable. Its value is formatted with the
        /// invariant culture so the numeric filters can parse it back. Entries with a null name or
        /// an unhandled type are skipped.
        /// </summary>
        void AddConfigValue(PendingChange pendingChange, List<ChangedVariable> changedVariables, Entry variablePointer) {

            string? name = variablePointer.GetName();
            string? value = string.Empty;
            switch (variablePointer.GetEntryType()) {
                case Assimp.ConfigParser.Type.Text:
                    value = Assimp.ConfigParser.IntPtrToString(variablePointer.GetTextValue());
                    if (name != null && value != null) {
                        changedVariables.Add(new ChangedVariable() {
                            Name = name,
                            Value = value,
                            ParentPendingChange = pendingChange
                        });
                    }
                    break;
                case Assimp.ConfigParser.Type.Float:
                    value = variablePointer.GetFloatValue().ToString(CultureInfo.InvariantCulture);
                    if (name != null && value != null) {
                        changedVariables.Add(new ChangedVariable() {
                            Name = name,
                            Value = value,
                            ParentPendingChange = pendingChange
                        });
                    }
                    break;
                case Assimp.ConfigParser.Type.Double:
                    value = variablePointer.GetDoubleValue().ToString(CultureInfo.InvariantCulture);
                    if (name != null && value != null) {
                        changedVariables.Add(new ChangedVariable() {
                            Name = name,
                            Value = value,
                            ParentPendingChange = pendingChange
                        });
                    }
                    break;
                case Assimp.ConfigParser.Type.Int:
                    value = variablePointer.GetIntValue().ToString(CultureInfo.InvariantCulture);
                    if (name != null && value != null) {
                        changedVariables.Add(new ChangedVariable() {
                            Name = name,
                            Value = value,
                            ParentPendingChange = pendingChange
                        });
                    }
                    break;
                case Assimp.ConfigParser.Type.Int64:
                    value = variablePointer.GetInt64Value().ToString(CultureInfo.InvariantCulture);
                    if (name != null && value != null) {
                        changedVariables.Add(new ChangedVariable() {
                            Name = name,
                            Value = value,
                            ParentPendingChange = pendingChange
                        });
                    }
                    break;
                case Assimp.ConfigParser.Type.Array:
                    List<Assimp.ConfigParser.Type> typeList = new List<Assimp.ConfigParser.Type>();
                    string[] itemList = Assimp.ConfigParser.ParseArrayWithItemTypes(variablePointer, typeList);
                    // Items are joined inside braces. For example, items 1, 2 and 3 give
                    // "{1,2,3}".
                    value = "{" + string.Join(",", itemList) + "}";
                    if (name != null && value != null) {
                        changedVariables.Add(new ChangedVariable() {
                            Name = name,
                            Value = value,
                            ParentPendingChange = pendingChange
                        });
                    }
                    break;
                case Assimp.ConfigParser.Type.Bool:
                    // Gives "True" or "False", which text filters match ignoring case.
                    value = variablePointer.GetBooleanValue().ToString(CultureInfo.InvariantCulture);
                    if (name != null && value != null) {
                        changedVariables.Add(new ChangedVariable() {
                            Name = name,
                            Value = value,
                            ParentPendingChange = pendingChange
                        });
                    }
                    break;
                // Class entries and any other type add nothing here; CreateValueList handles
                // classes itself.
                default:
                    break;
            }
        }

        /// <summary>
        /// Appends a base class's direct values to the list being built. Nested classes inside the
        /// base are skipped and not followed.
        /// </summary>
        void ReadValuesFromClass(Entry configPointer, List<ChangedVariable> variableChanges, PendingChange classChange) {
            int valueCount = (int)configPointer.GetEntryCount();

            for (int i = 0; i < valueCount; i++) {
                Entry variablePointer = configPointer.GetEntry((ulong)i);
                if (variablePointer.GetEntryType() == Assimp.ConfigParser.Type.Class) {
                    continue;
                }
                AddConfigValue(classChange, variableChanges, variablePointer);
            }
        }

        /// <summary>
        /// Walks the tree depth-first. Each class is added to AllConfigChanges before its
        /// subclasses, with its path built by joining class names with " &gt;&gt; " starting from
        /// "configFile". Its own values come first, then values inherited along the FindBase chain.
        /// </summary>
        void CreateValueList(Entry configPointer, string path) {
            int childCount = (int)configPointer.GetEntryCount();
            PendingChange pendingChanges = new PendingChange();

            pendingChanges.Path = path;
            pendingChanges.AddedClass = false;

            // Added before any child is visited, so a parent always precedes its descendants in
            // the cache, even when the class has no entries.
            AllConfigChanges.Add(pendingChanges);

            // An empty class returns early, so its ChangedVariables is never replaced.
            if(childCount < 1) {
                return;
            }

            List<ChangedVariable> changedVariables = new List<ChangedVariable>();
            for (int i = 0; i < childCount; i++) {
                Entry variablePointer = configPointer.GetEntry((ulong)i);
                if (variablePointer.GetEntryType() == Assimp.ConfigParser.Type.Class) {
                    string name = variablePointer.GetName() == null ? "" : variablePointer.GetName();
                    // Nested classes become entries of their own and are not part of this class's
                    // variable list. A null name gives a path ending in " >> ".
                    CreateValueList(variablePointer, path + " >> " + name);
                    continue;
                }
                AddConfigValue(pendingChanges, changedVariables, variablePointer);
            }
            Entry basePointer = Entry.Zero;

            basePointer = configPointer.FindBase();
            // Follows bases until FindBase returns Entry.Zero, nearest base first. For example,
            // Car with its own speed and a base Vehicle with speed and mass gives the list
            // [speed(Car), speed(Vehicle), mass].
            while(basePointer != Entry.Zero) {
                ReadValuesFromClass(basePointer, changedVariables, pendingChanges);

                basePointer = basePointer.FindBase();
            }
            // Assigned only after the base chain is read, so the entry holds own and inherited
            // values together.
            pendingChanges.ChangedVariables = new ObservableCollection<ChangedVariable>(changedVariables);

        }

        private void ExportAsPBO_Click(object sender, RoutedEventArgs e) {
            if(Owner is MainWindow mainWindow) {
                Cursor = Cursors.Wait;
                // Runs on the UI thread and blocks until the owner finishes. This button passes
                // true and the config button passes false.
                mainWindow.SaveAsConfigPatch(true);
                Cursor = Cursors.Arrow;
            }
        }

        private void ExportToConfig_Click(object sender, RoutedEventArgs e) {
            if (Owner is MainWindow mainWindow) {
                Cursor = Cursors.Wait;
                mainWindow.SaveAsConfigPatch(false);
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Three export paths. Changes only with filters unchecked exports all pending changes.
        /// Changes only with filters checked or indeterminate runs the filtered export. Any other
        /// choice exports the full cache.
        /// </summary>
        private void ExportToCSV_Click(object sender, RoutedEventArgs e) {
            if (!PremiumFeature) {
                if (Owner is MainWindow mainWindow) {
                    mainWindow.PremiumFeaturesNotAllowed();
                    return;
                }
            }

            if(ChangesOnlyRadioButton.IsChecked.GetValueOrDefault(false)) {
                // Compares against false, so a null (indeterminate) check state takes the filtered
                // path.
                if(FiltersCheckBox.IsChecked == false) {
                    BatchExportAllPendingChanges();
                    return;
                }
                BatchExportFilteredPendingChanges();
            } else {
                FullCacheBatchExport();
            }
        }

        /// <summary>
        /// Sets IsEnabled on direct Control children and descends only into nested Panels. Elements
        /// inside other containers are not reached.
        /// </summary>
        void EnableDisableChildren(Panel parent, bool isEnabled) {
            foreach (var item in parent.Children) {
                if (item is Control control) {
                    control.IsEnabled = isEnabled;
                }
                if (item is Panel panel) {
                    EnableDisableChildren(panel, isEnabled);
                }
            }
        }

        /// <summary>
        /// Even when enabling, full-cache mode in premium keeps PBO and config export off, because
        /// those only make sense for the pending changes.
        /// </summary>
        void EnableDisableExportButtons(bool isEnabled) {
            ExportAsPBOButton.IsEnabled = isEnabled;
            ExportToConfigButton.IsEnabled = isEnabled;
            ExportToCSVButton.IsEnabled = isEnabled;

            //If premium and in full cache mode, disable PBO and config patch export
            if (PremiumFeature) {
                if (FullCacheRadioButton.IsChecked.GetValueOrDefault(false)) {
                    //Disable Export as PBO
                    ExportAsPBOButton.IsEnabled = false;
                    //Disable Export as Config Patch
                    ExportToConfigButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Turning premium features on also turns filters on, which enables the filter controls
        /// through the UseFilters setter.
        /// </summary>
        void EnableDisablePremiumFeatures(bool isPremiumEnabled) {
            UseFilters = isPremiumEnabled;
        }

        /// <summary>
        /// Full-cache mode allows only CSV export, so the PBO and config-patch buttons are disabled
        /// while it is selected.
        /// </summary>
        private void FullCacheRadioButton_Click(object sender, RoutedEventArgs e) {

            //Premium Feature
            if(!PremiumFeature) {
                if (Owner is MainWindow mainWindow) {
                    mainWindow.PremiumFeaturesNotAllowed();
                    // Setting IsChecked in code raises Checked but not Click, so
                    // ChangesOnlyRadioButton_Click does not run here.
                    ChangesOnlyRadioButton.IsChecked = true;
                }
                return;
            }

            if (PremiumFeature) {
                //Disable Export as PBO
                ExportAsPBOButton.IsEnabled = false;
                //Disable Export as Config Patch
                ExportToConfigButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// For users without premium features, this undoes the tick and shows the owner's message.
        /// </summary>
        private void FiltersCheckBox_Click(object sender, RoutedEventArgs e) {

            //Premium Feature
            if (!PremiumFeature) {
                if (Owner is MainWindow mainWindow) {
                    mainWindow.PremiumFeaturesNotAllowed();
                    FiltersCheckBox.IsChecked = false;
                }
                return;
            }

        }

        /// <summary>
        /// Leaving full-cache mode makes PBO and config-patch export available again.
        /// </summary>
        private void ChangesOnlyRadioButton_Click(object sender, RoutedEventArgs e) {
            //Re-enable export as PBO and config patch buttons
            ExportAsPBOButton.IsEnabled = true;
            ExportToConfigButton.IsEnabled = true;
        }
    }
}
