/*
 * A labelled combo box whose choices come from a comma-separated string and whose current choice
 * can be checkpointed and restored. Setting ComboBoxItems fills ComboBoxItemsSource through its
 * change callback, while SettingValue replaces the whole list. Both then select
 * DefaultSelectedIndex. On first load the selection is reset to the default and recorded as the
 * checkpoint, and IsModified compares SelectionText with that checkpoint. Selection changes raise
 * ValueChanged and a PropertyChanged for IsModified so bound views refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace Tools.TORDENEX
{
	public partial class ComboBoxInput : UserControl, INotifyPropertyChanged
	{
		public bool IsPopupVisible;
		#region Notify Property Management
		public event PropertyChangedEventHandler? PropertyChanged;
		private void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
		#endregion

		#region Dependency properties
		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(ComboBoxInput));

		public static readonly DependencyProperty TooltipProperty = DependencyProperty.Register("Tooltip", typeof(string), typeof(ComboBoxInput));
		/// <summary>
		/// This is the only property here with a change callback. Because its default is the empty
		/// string, the callback runs only once a different value is set.
		/// </summary>
		public static readonly DependencyProperty ComboBoxItemsProperty = DependencyProperty.Register("ComboBoxItems", typeof(string), typeof(ComboBoxInput),new PropertyMetadata("",  OnComboBoxItemsPropertyChanged ));

		public static readonly DependencyProperty ComboBoxItemsSourceProperty = DependencyProperty.Register("ComboBoxItemsSource", typeof(ObservableCollection<string>), typeof(ComboBoxInput));

		public static readonly DependencyProperty SelectionTextProperty = DependencyProperty.Register("SelectionText", typeof(string), typeof(ComboBoxInput));

		public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ComboBoxInput));
		public static readonly DependencyProperty DefaultSelectedIndexProperty = DependencyProperty.Register("DefaultSelectedIndex", typeof(int), typeof(ComboBoxInput));
		#endregion

		public event EventHandler? ValueChanged;

		#region CLR Accessors

		public string? Label
		{
			get => GetValue(LabelProperty) as string;
			set => SetValue(LabelProperty, value);
		}

		public string Tooltip
		{
			get => (string)GetValue(TooltipProperty);
			set => SetValue(TooltipProperty, value);
		}

		public string ComboBoxItems
		{
			get => (string)GetValue(ComboBoxItemsProperty);
			set => SetValue(ComboBoxItemsProperty, value);
		}
		private static void OnComboBoxItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ComboBoxInput c = (ComboBoxInput)d;
			c.LoadComboItems();
		}

		public ObservableCollection<string> ComboBoxItemsSource
		{
			get => (ObservableCollection<string>)GetValue(ComboBoxItemsSourceProperty);
			private set => SetValue(ComboBoxItemsSourceProperty, value);
		}

		public string SelectionText
		{
			get => (string)GetValue(SelectionTextProperty);
			set => SetValue(SelectionTextProperty, value);
		}

		public int SelectedIndex
		{
			get => (int)GetValue(SelectedIndexProperty);
			set => SetValue(SelectedIndexProperty, value);
		}

		public int DefaultSelectedIndex
		{
			get => (int)GetValue(DefaultSelectedIndexProperty);
			set => SetValue(DefaultSelectedIndexProperty, value);
		}

		/// <summary>
		/// The setter hands the value to SetSelection(string) through runtime binding, so it must
		/// be a string at run time. The getter returns SelectionText.
		/// </summary>
		public dynamic? SettingValue
		{
			get { return SelectionText; }
			set
			{
				SetSelection(value);
			}
		}

		private void SetSelection(string value)
		{
			// Example: "Low, Medium ,High" becomes Low, Medium and High. A new collection replaces
			// the old one instead of adding to it.
			this.ComboBoxItemsSource = new ObservableCollection<string>(value.Split(',').Select(p => p.Trim()));

			this.SelectedIndex = this.DefaultSelectedIndex;
			// DefaultSelectedIndex must lie within the list, or the indexer throws
			// ArgumentOutOfRangeException. With the default of 0, the first item is chosen.
			this.SelectionText = this.ComboBoxItemsSource[this.DefaultSelectedIndex];
		}

		#endregion
		private string _checkpointValue = "";
		public ComboBoxInput()
		{
			// ComboBoxItemsSource has no default value of its own. It is created here so
			// LoadComboItems always has a collection to add to.
			ComboBoxItemsSource = new ObservableCollection<string>();
			InitializeComponent();
			DataContext = this;

		}

		private void LoadComboItems()
		{
			if (!String.IsNullOrEmpty(ComboBoxItems))
			{
				// Load the combobox
				foreach (var item in ComboBoxItems.Split(","))
				{
					// Items are appended to the existing collection, unlike SetSelection, which
					// replaces it.
					ComboBoxItemsSource.Add(item.Trim());
				}
				SelectedIndex = DefaultSelectedIndex;
				// Like SetSelection, this needs DefaultSelectedIndex to lie within the loaded
				// items.
				SelectionText = ComboBoxItemsSource[DefaultSelectedIndex];
			}

		}
		#region Event Handlers
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ValueChanged?.Invoke(this, e);
			NotifyPropertyChanged("IsModified");
		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.SelectedIndex = this.DefaultSelectedIndex;
			CheckPoint();
			// Unsubscribing makes the reset and checkpoint happen only on the first Loaded event.
			// Later loads of the same control keep the current selection.
			this.Loaded -= UserControl_Loaded;
		}
		#endregion
		#region Methods and Accessors
		public void CheckPoint()
		{
			_checkpointValue = this.SelectionText;
			NotifyPropertyChanged("IsModified");
		}
		public void Restore()
		{
			// Only the text is restored. SelectedIndex is left as it is.
			this.SelectionText = _checkpointValue;
			NotifyPropertyChanged("IsModified");
		}
		public bool IsModified
		{
			// True whenever the current text differs from the last checkpoint. Before the first
			// checkpoint, the checkpoint is the empty string.
			get => this.SelectionText != this._checkpointValue;
		}
		#endregion

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Restore();
		}
	}
}
