/*
 * Holds one group of BatchFilterRow conditions in FilterRowStack and adds rows on demand. The
 * entry removes itself unless it is the last one, and CreateOneOperationList turns its rows into
 * tuples.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Tools.TORDENEX
{
    /// <summary>
    /// Interaction logic for BatchFilterEntry.xaml
    /// </summary>
    public partial class BatchFilterEntry : UserControl
    {
        public BatchFilterEntry()
        {
            InitializeComponent();
        }

        private void AddCondition_Click(object sender, RoutedEventArgs e)
        {
            this.FilterRowStack.Children.Add(new BatchFilterRow());
        }

        private void DeleteEntry_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the direct parent is a StackPanel; the count check keeps at least one entry
            // in it.
            UIElementCollection collection = ((StackPanel)this.Parent).Children;

            if (collection.Count > 1)
            {
                collection.Remove(this);
            }
        }

        public List<Tuple<int, int, string>> CreateOneOperationList()
        {
            List<Tuple<int, int, string>> operationList = new List<Tuple<int, int, string>>();


            foreach (BatchFilterRow row in FilterRowStack.Children)
            {
                // Each tuple is (type index, operation index, text with double quotes removed), so
                // Path, Contains and text "abc" give (1, 2, abc); an unselected combo box gives
                // -1.
                operationList.Add(Tuple.Create(row.TypeComboBox.SelectedIndex, row.OperationComboBox.SelectedIndex, row.OperationText.Text.Replace("\"", "")));
            }

            return operationList;
        }
    }
}
