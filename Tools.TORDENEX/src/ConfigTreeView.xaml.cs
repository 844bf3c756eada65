/*
 * A WPF user control that shows ConfigTreeViewItem nodes in a TreeView, with a filter box and code
 * to select a node from a path string. Items and FilterText are dependency properties, and a
 * replaced Items collection is also announced through PropertyChanged. Typing in the filter box
 * copies its text into FilterText and, when the text really changed, asks the main window to apply
 * a name filter. Selecting a node either raises SelectedItemChanged or, for a SubClass header,
 * queues SelectTreeViewItem. That method walks the ancestor chain the main window returns, makes
 * virtualized levels create their containers, expands each ancestor and selects the last one.
 */
using Tools.ModelExchanger;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tools.TORDENEX;

/// <summary>
/// Interaction logic for ConfigTreeView.xaml.
/// </summary>
public partial class ConfigTreeView : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Callers pass the property name as a string, e.g. "FilterText" from OnKeyPress and the
    /// dependency property's name from OnItemsChanged.
    /// </summary>
    public void OnPropertyChanged(string property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    public event RoutedEventHandler? SelectedItemChanged;

    /// <summary>
    /// Called both for the TreeView's own selection change and from OnItemSelected, so handlers may
    /// receive either RoutedPropertyChangedEventArgs&lt;object&gt; or plain RoutedEventArgs.
    /// </summary>
    public void OnSelectedItemChanged(RoutedEventArgs e)
    {
        SelectedItemChanged?.Invoke(this, e);
    }

    public ConfigTreeView()
    {
        // this DataContext only for UI customization in other User-Controls; set in own DataContext to get full functionality
        DataContext = this;
        InitializeComponent();
    }

    public ObservableCollectionEx<ConfigTreeViewItem>? Items
    {
        get => (ObservableCollectionEx<ConfigTreeViewItem>?)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    /// <summary>
    /// Every change to Items, whether by binding or by direct assignment, goes through
    /// OnItemsChanged, which repeats it as a PropertyChanged notification.
    /// </summary>
    public static readonly DependencyProperty ItemsProperty =
        DependencyProperty.Register(nameof(Items), typeof(ObservableCollectionEx<ConfigTreeViewItem>), typeof(ConfigTreeView),
            new FrameworkPropertyMetadata(new ObservableCollectionEx<ConfigTreeViewItem>(), OnItemsChanged));

    /// <summary>
    /// Runs only when the collection reference is replaced, not when items are added to or removed
    /// from the same collection.
    /// </summary>
    private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ConfigTreeView view)
        {
            view.OnPropertyChanged(e.Property.Name);
        }
    }

    public string? FilterText
    {
        get => (string?)GetValue(FilterTextProperty);
        set => SetValue(FilterTextProperty, value);
    }

    /// <summary>
    /// Starts as an empty string; OnKeyPress compares each new value with the previous one, so only
    /// real text changes trigger filtering.
    /// </summary>
    public static readonly DependencyProperty FilterTextProperty =
        DependencyProperty.Register(nameof(FilterText), typeof(string), typeof(ConfigTreeView),
            new FrameworkPropertyMetadata(""));

    /// <summary>
    /// Reflection handles for the ItemsControl's internal items-host panel and for the Panel method
    /// that creates its item generator. SelectTreeViewItem uses them to force containers into
    /// existence for items that virtualization has not realized yet.
    /// </summary>
    private static readonly PropertyInfo? ItemsHostPropertyInfo = typeof(ItemsControl).GetProperty("ItemsHost", BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly MethodInfo? EnsureGeneratorMethodInfo = typeof(Panel).GetMethod("EnsureGenerator", BindingFlags.Instance | BindingFlags.NonPublic);

    #region Event handlers

    private void TreeViewControl_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        OnSelectedItemChanged(e);
    }

    /// <summary>
    /// Handles the routed Selected event bubbling up from any TreeViewItem. Headers whose Path is
    /// "&lt;unknown&gt;" are ignored. A ConfigTreeViewItem header is stored and selected, while a
    /// SubClass header redirects the selection to the node at subClass.Path.
    /// </summary>
    void OnItemSelected(object sender, RoutedEventArgs e)
    {
        // don't forget to attach this event in xaml not only on the TreeView but also on all ItemControls which might be contained in the TreeView
        // (see example 3 at the bottom of that page: http://msdn.microsoft.com/en-us/library/system.windows.controls.treeviewitem.selected.aspx)

        if (sender is not TreeView tree)
            return;
        if (e.OriginalSource == null)
            return;
        if (e.OriginalSource is TreeViewItem treeItem)
        {
            if (treeItem.Header is ConfigTreeViewItem item)
            {
                if (item.Path.Equals("<unknown>"))
                {
                    return;
                }

                // Tag holds the clicked TreeViewItem container, not the data item.
                tree.Tag = e.OriginalSource;
                treeItem.IsSelected = true;
                OnSelectedItemChanged(e);
                
            }
            else
            {
                object header = treeItem.Header;
                if (header is SubClass subClass)
                {
                    // Queued on the dispatcher, so the jump runs after the current selection event
                    // has finished instead of inside it.
                    Application.Current.Dispatcher.BeginInvoke(() => SelectTreeViewItem(subClass.Path));
                }
            }
        }
    }

    /// <summary>
    /// The new text reaches FilterText only through the text box binding, so it is pushed before
    /// reading. Comparing the old and new values lets keys that leave the text unchanged, such as
    /// arrows, return early.
    /// </summary>
    private void OnKeyPress(object sender, KeyEventArgs e)
    {
  

        var oldFilter = FilterText;

        var bindingExpression = Filter.GetBindingExpression(PreviewTextBox.RealTextProperty);
        bindingExpression?.UpdateSource();

        var newFilter = FilterText ?? "";
        if (newFilter == oldFilter)
        {
            return;
        }

        OnPropertyChanged("FilterText");
        if (Items is not null)
        {
            // An empty filter shows every node through a predicate that accepts all, with false
            // passed. Otherwise nodes whose Name contains the text, ignoring case, are kept with
            // true passed; e.g. "port" matches "ExportPath".
            if (newFilter.Length < 1)
            {
                UIHelpers.GetMainWindow(this)?.ApplyFilter(node => true, false);
            }
            else
            {
                UIHelpers.GetMainWindow(this)?.ApplyFilter(node => node.Name.Contains(newFilter, StringComparison.InvariantCultureIgnoreCase), true);
            }
        }
    }

    #endregion

    private void TreeViewControl_OnKeyUp(object sender, KeyEventArgs e)
    {
        // The modifier check uses a mask, so Ctrl+C still copies the selected node's Name when
        // other modifiers are held as well.
        if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
        {
            if (sender is TreeView control && control.SelectedItem is ConfigTreeViewItem item)
            {
                Clipboard.SetText(item.Name);
                Clipboard.GetText();
            }
        }
    }

    /// <summary>
    /// Copies the same Name as Ctrl+C, taken from whichever item is selected after the click.
    /// </summary>
    private void TreeViewControl_OnDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is TreeView control && control.SelectedItem is ConfigTreeViewItem item)
        {
            Clipboard.SetText(item.Name);
            Clipboard.GetText();
        }
  
    }
    
    /// <summary>
    /// This searches through the treeViewItem ancestors to find the path specified
    /// </summary>
    public void SelectTreeViewItem(string? path)
    {
        if (path == null)
        {
            return;
        }

        // Quotes and spaces are removed and the rest is split on ">>", e.g. "A >> \"B\" >> C"
        // becomes A, B, C. The main window turns these parts into the chain of nodes from the root
        // to the target. The wait cursor set here is reset to the arrow on every exit.
        MainWindow mainWindow = UIHelpers.GetMainWindow(this)!;
        mainWindow.Cursor = System.Windows.Input.Cursors.Wait;
        string[] split = path.Replace("\"", "").Replace(" ", "").Split(">>");
        var ancestors = mainWindow.GetAncestors(split);
        
        if (ancestors is null)
        {
            mainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            return;
        }

        // Descends one level per ancestor, starting at the TreeView, and parentControl becomes
        // each ancestor's container in turn.
        ItemsControl parentControl = TreeViewControl;
        for (int i = 0; i < ancestors.Count; i++)
        {
            ConfigTreeViewItem child = ancestors[i];
            // If no container exists yet, the template and items presenter are applied so the host
            // panel exists, then the panel's generator is ensured and the index brought into view.
            // This makes the panel realize the container, which is then fetched by index.
            if (parentControl.ItemContainerGenerator.ContainerFromItem(child) is not TreeViewItem treeViewItem)
            {
                parentControl.ApplyTemplate();
                var treeItemsPresenter = (ItemsPresenter)parentControl.Template.FindName(@"ItemsHost", parentControl);
                if (treeItemsPresenter != null)
                {
                    treeItemsPresenter.ApplyTemplate();
                }
                else
                {
                    parentControl.UpdateLayout();
                }

                var itemsHostPanel = ItemsHostPropertyInfo?.GetValue(parentControl, null) as VirtualizingPanel;
                // Without a virtualizing host panel the container cannot be realized, so the walk
                // stops and only the cursor is reset.
                if (itemsHostPanel == null)
                {
                    break;
                }

                EnsureGeneratorMethodInfo?.Invoke(itemsHostPanel, null);
                int indexToSelect = parentControl.Items.IndexOf(child);

                if (indexToSelect < 0)
                {
                    mainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                    return;
                }

                itemsHostPanel.BringIndexIntoViewPublic(indexToSelect);

                treeViewItem = parentControl.ItemContainerGenerator.ContainerFromIndex(indexToSelect) as TreeViewItem;
            }

            if (treeViewItem == null)
            {
                mainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }

            // Only the last ancestor is selected and scrolled to. Each earlier node is expanded
            // through its data item so its children get containers for the next pass.
            if (child == ancestors[^1])
            {
                treeViewItem.IsSelected = true;
                treeViewItem.BringIntoView();
                mainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }
            else
            {
                child.IsExpanded = true;
                parentControl = treeViewItem;
            }
        }

        mainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
    }
}
