using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Tools.TORDENEX;

/// <summary>
/// Interaction logic for HierarchyDataGrid.xaml.
/// </summary>
public partial class HierarchyDataGrid
{
    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
    public static readonly DependencyProperty ArrayValueProperty =
        DependencyProperty.Register(nameof(ArrayValue), typeof(string), typeof(HierarchyDataGrid),
            new FrameworkPropertyMetadata(""));

    /// <summary>
    /// The original value of the variable as string.
    /// </summary>
    public string ArrayValue
    {
        get => (string)GetValue(ArrayValueProperty);
        set => SetValue(ArrayValueProperty, value);
    }

    /// <summary>
    /// The split variable that contains always a value, which is a array, or a single value.
    /// </summary>

    public ObservableCollection<EditingRow> SplitValues
    {
        get => _splitValues;
        set
        {
            _splitValues = value;
            OnPropertyChanged(nameof(SplitValues));
        }
    }

    // Each row contains single value, might consist an array itself.
    public ObservableCollection<EditingRow> _splitValues = new ObservableCollection<EditingRow>();

    public HierarchyDataGrid()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns the index of the brace that closes the first one, e.g. 4 for "{a,b},c" and 5 for
    /// " {a,b},c"; text before the first brace is skipped. -1 means the braces never balance.
    /// </summary>
    private int FindIndexOfBelongingBracket(string value)
    {
        int opened = 0;
        int closed = 0; ;
        for (int i = 0; i < value.Length; i++)
        {
            if (value[i] == '{')
            {
                opened++;
            }

            if (value[i] == '}')
            {
                closed++;
            }

            if (opened > 0 && closed == opened)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Takes the first element off workValue and adds it to splitValues, e.g. "{a,b},c" adds
    /// "{a,b}" and leaves "c". A brace before the first comma takes the element up to its matching
    /// brace.
    /// </summary>
    private void CreateNewValue(List<string> splitValues, ref string workValue)
    {
        int commaPos = workValue.IndexOf(",");

        string findValue = workValue;

        if (commaPos > -1)
        {
            findValue = findValue.Substring(0, commaPos);
        }

        if (findValue.Contains("{"))
        {
            int index = FindIndexOfBelongingBracket(workValue);
            findValue = workValue.Substring(0, ++index);
            splitValues.Add(findValue);
            commaPos = index;
        }
        else
        {
            splitValues.Add(findValue);
        }

        // Drops the separating comma as well, unless the element ran to the end of the text.
        if (commaPos < 0 || workValue.Length == commaPos)
        {
            workValue = workValue.Substring(findValue.Length);
        }
        else
        {
            workValue = workValue.Substring(findValue.Length + 1);
        }
    }
    /// <summary>
    /// Splits a brace-free-ended list into top-level rows; rows still containing '{' are flagged so
    /// they open as nested grids and cannot be edited directly.
    /// </summary>
    public void SplitArrayValues(string value)
    {
        List<string> values = new List<string>();


        SplitValues.Clear();

        ArrayValue = value;

        string workValue = ArrayValue;
        
        while (workValue.Length > 0)
        {
            CreateNewValue(values, ref workValue);
        }

        foreach (var valueString in values)
        {
            SplitValues.Add(new EditingRow
                {Value = valueString, ContainsBracket = valueString.Contains('{')});
        }

        ParentGrid.ItemsSource = SplitValues;


    }

    private void OnLoadingRowDetails(object? sender, DataGridRowDetailsEventArgs e)
    {
            if (e.DetailsElement is HierarchyDataGrid childDataGrid
                && e.Row.Item is EditingRow editingRow && editingRow.Value != null)
            {
                // Nested rows are split with their outer braces removed, the same rule the editing
                // window applies to the full value; spaces around the braces are dropped first.
                var nestedValue = editingRow.Value.Trim();
                childDataGrid.SplitArrayValues(nestedValue.Substring(1, nestedValue.Length - 2));
            }    
    }

    private void OnBeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {
        if (e.Row.Item is EditingRow editingRow && editingRow.Value != null && editingRow.ContainsBracket)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Writes this grid's recombined value back into the selected row of the enclosing grid so
    /// changes in nested rows reach the outer value.
    /// </summary>
    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender != null)
        {
            var boundValue = CombineValues();
            var parentGrid = this.FindParent<DataGrid>("ParentGrid");
            if (parentGrid is not null)
            {
                if (parentGrid.SelectedItem is EditingRow editingRow)
                {
                    editingRow.Value = boundValue;
                }
            }
        }
            
    }

    private string CombineValues()
    {
        string arrayString = string.Empty;

        foreach (EditingRow row in SplitValues)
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
