/*
 * A small owned window that edits a brace-delimited array value as rows in a HierarchyDataGrid.
 * UpdateDataGridValue loads the value into the grid. OK writes the rows back as one braced string
 * into the selected ClassEditor row of the owning main window. Close sets that row's ToEdit to
 * null instead, and both buttons cancel the pending grid edit and then close the window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Tools.TORDENEX;

/// <summary>
/// Interaction logic for EditingWindow.xaml.
/// </summary>
public partial class EditingWindow: INotifyPropertyChanged
{
    public static int WindowCount { get; set; }

    internal EditingWindow(Window owner, string title)
    {
        Title = title;      
        InitializeComponent();

        Owner = owner;
        DataContext = this;
    }

    /// <summary>
    /// Expects the value to start and end with braces, so "{1,2,3}" hands "1,2,3" to the grid; a
    /// value shorter than two characters makes Substring throw.
    /// </summary>
    public void UpdateDataGridValue(string value)
    {
        // Get rid of brackets at beginning and end
        EditingGrid.SplitArrayValues(value.Substring(1, value.Length-2));
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        if (Owner is MainWindow mainWindow)
        {
            var classEditorRow = mainWindow.ClassEditor.SelectedItem as ClassEditorRow;
            if (classEditorRow != null)
            {
                classEditorRow.ToEdit = null;
                mainWindow.ClassEditor.CancelEdit();
            }
        }

        this.Close();
    }

    /// <summary>
    /// Pressing the left button anywhere on the window lets it be dragged.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        this.DragMove();
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void NotifyPropertyChanged(string property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    private void OK_Click(object? sender, RoutedEventArgs e)
    {
        if (Owner is MainWindow mainWindow)
        {
            var classEditorRow = mainWindow.ClassEditor.SelectedItem as ClassEditorRow;
            if (classEditorRow != null)
            {
                classEditorRow.ToEdit = CombineValues();
                mainWindow.ClassEditor.CancelEdit();
            }
        }
        this.Close();
    }

    /// <summary>
    /// Rows "1" and "{2,3}" give "{1,{2,3}}", and no rows at all give "{}".
    /// </summary>
    private string CombineValues()
    {
        string arrayString = string.Empty;

        foreach (EditingRow row in EditingGrid.SplitValues)
        {
            arrayString += row.Value + ",";
        }

        if (arrayString.Length > 0)
        {
            arrayString = arrayString.Remove(arrayString.Length-1);
        }

        arrayString = "{" + arrayString + "}";

        return arrayString;
    }
}
