/*
 * One filter condition row. The constructor fills the type and operation combo boxes with fixed
 * label lists, and the delete button removes the row from its StackPanel parent unless it is the
 * only row left.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace Tools.TORDENEX
{
    /// <summary>
    /// Interaction logic for BatchFilterRow.xaml
    /// </summary>
    public partial class BatchFilterRow : UserControl
    {
        public BatchFilterRow()
        {
            InitializeComponent();
            // Item order sets the index that BatchFilterEntry.CreateOneOperationList reports, with
            // Class Name at 0 through Value at 3; reordering changes what stored indices mean.
            ObservableCollection<string> types = new ObservableCollection<string>();
            types.Add("Class Name");
            types.Add("Path");
            types.Add("Parameter Name");
            types.Add("Value");

            // Indices run from Is Equal To at 0 to Smaller Than at 5, in the order added below.
            ObservableCollection<string> operationTypes = new ObservableCollection<string>();
            operationTypes.Add("Is Equal To");
            operationTypes.Add("Does Not Equal To");
            operationTypes.Add("Contains");
            operationTypes.Add("Does Not Contain");
            operationTypes.Add("Greater Than");
            operationTypes.Add("Smaller Than");

            TypeComboBox.ItemsSource = types;
            OperationComboBox.ItemsSource = operationTypes;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            UIElementCollection collection = ((StackPanel)this.Parent).Children;

            if (collection.Count > 1)
            {
                collection.Remove(this);
            }
        }
    }
}
