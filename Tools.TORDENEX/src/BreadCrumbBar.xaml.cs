/*
 * Hosts a list of breadcrumbs and tells a single click from a double click with a timer set to the
 * system double-click time. A first click starts the timer. If no second click arrives before it
 * ticks, the selected crumb's Path is sent to the main window's configuration tree to select that
 * item. A second click stops the timer before it ticks and instead copies a quoted path of the
 * crumbs up to the selection to the clipboard. The Crumbs property keeps the collection-changed
 * subscription on whichever collection is current.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace Tools.TORDENEX
{
	public partial class BreadCrumbBar : UserControl, INotifyPropertyChanged
	{
		#region Notify Property Management
		public event PropertyChangedEventHandler? PropertyChanged;
		protected void OnPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
		#endregion
		#region Class Properties
		/// <summary>
		/// Shared by the click handler, which starts or stops it, and the tick handler, which stops
		/// it and then acts.
		/// </summary>
		private DispatcherTimer? BreadCrumbTimer;
		#endregion
		#region Dependency properties
		public static readonly DependencyProperty CrumbsProperty =	DependencyProperty.Register("Crumbs", typeof(ObservableCollection<BreadCrumb>), typeof(BreadCrumbBar),	new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,new PropertyChangedCallback(OnCrumbsChanged)));
		#endregion
		public BreadCrumbBar()
		{
			DataContext	= this;
			InitializeComponent();
			// This DispatcherTimer constructor starts the timer at once. The next line stops it so
			// nothing fires before the first click. The system double-click time is the window in
			// which a second click cancels the single-click action.
			BreadCrumbTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime), DispatcherPriority.Background,	BreadCrumbTimer_Tick, System.Windows.Threading.Dispatcher.CurrentDispatcher);
			BreadCrumbTimer?.Stop();
		}
		#region Event Handlers
		/// <summary>
		/// The timer is stopped first so one click selects the tree item once instead of on every
		/// tick.
		/// </summary>
		private void BreadCrumbTimer_Tick(object? sender, EventArgs e)
		{
			BreadCrumbTimer?.Stop();
			if (CrumbBar != null && CrumbBar.SelectedItem is BreadCrumb bC)
			{
				// If no main window is found, the tick does nothing further.
				MainWindow? mw = UIHelpers.GetMainWindow(this);
				mw?.ConfigTreeViewControl
							.SelectTreeViewItem(bC.Path);
			}
		}
		private void CreatePathForCopying(ListView lv)
		{
			if (lv.SelectedItem is BreadCrumb selectedCrumb)
			{
				if (lv.ItemsSource is ObservableCollection<BreadCrumb> breadCrumbs)
				{
					// Example: with crumbs root, "A" and "B" and "B" selected, the index is 2 and
					// the text is configFile >> "A" >> "B". The first crumb is never added and
					// "configFile" stands in its place. Selecting that crumb, or a crumb not in
					// the collection (index -1), copies just configFile.
					int foundItemIndex = breadCrumbs.IndexOf(selectedCrumb);
					string path = "configFile";
					for (int idx = 1; idx <= foundItemIndex; idx++)
					{
						path += " >> \"" + breadCrumbs[idx].Text + "\"";
					}
					Clipboard.SetText(path);
					Clipboard.GetText();
				}
			}
		}
		private void CrumbBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 1)
			{
				BreadCrumbTimer?.Start();
				return;
			}
			// Stopping the timer here cancels the pending single-click selection started by the
			// first click.
			if (e.ClickCount > 1)
			{
				BreadCrumbTimer?.Stop();
				if (CrumbBar != null)
					CreatePathForCopying(CrumbBar);
			}
		}
		#endregion
		#region CLR Accessors
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Value already set to proper type")]
		public ObservableCollection<BreadCrumb> Crumbs
		{
			get => (ObservableCollection<BreadCrumb>)GetValue(CrumbsProperty);
			set => SetValue(CrumbsProperty, value);
		}
		#endregion
		#region Property callbacks
		private static void OnCrumbsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is BreadCrumbBar bcBar)
			{
				// The old collection is unhooked before the new one is hooked. This keeps the bar
				// from reacting to a collection it no longer shows.
				if (e.OldValue is ObservableCollection<BreadCrumb> oldValue)
				{
					oldValue.CollectionChanged -= bcBar.OnCrumbChanged;
				}
				if (e.NewValue is ObservableCollection<BreadCrumb> newValue)
				{
					newValue.CollectionChanged	+= bcBar.OnCrumbChanged;
				}
				bcBar.OnPropertyChanged(e.Property.Name);
			}
		}
		#endregion
		#region Collection Handlers
		private void OnCrumbChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
		}
		#endregion
	}
}
