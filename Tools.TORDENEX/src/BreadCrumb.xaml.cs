/*
 * A single breadcrumb segment that binds its XAML to itself and mirrors its three dependency
 * properties into INotifyPropertyChanged. Whenever ShowRoot, ShowChevron or Text changes, whether
 * by code, style or binding, the matching static callback raises PropertyChanged under the same
 * name. Path and CrumbParent are plain properties and raise no notification. The bar reads Path to
 * find the matching tree item.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Tools.TORDENEX
{
	public partial class BreadCrumb : UserControl, INotifyPropertyChanged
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
		/// Not a dependency property. Setting it raises no PropertyChanged, so a binding to it
		/// reads only the value present when the binding evaluates.
		/// </summary>
		public string Path { get; set; } = string.Empty;
		public IntPtr CrumbParent { get; set; } = System.IntPtr.Zero;
		#endregion
		#region Dependency properties
		/// <summary>
		/// Both visibility properties default to Hidden, which still reserves layout space. Text
		/// defaults to "DefaultCrumb".
		/// </summary>
		public static readonly DependencyProperty ShowRootProperty =	DependencyProperty.Register("ShowRoot", typeof(Visibility), typeof(BreadCrumb),	new FrameworkPropertyMetadata(Visibility.Hidden, FrameworkPropertyMetadataOptions.None,new PropertyChangedCallback(OnShowRootChanged)));
		public static readonly DependencyProperty ShowChevronProperty =	DependencyProperty.Register("ShowChevron", typeof(Visibility), typeof(BreadCrumb),	new FrameworkPropertyMetadata(Visibility.Hidden, FrameworkPropertyMetadataOptions.None,	new PropertyChangedCallback(OnShowChevronChanged)));
		public static readonly DependencyProperty TextProperty =	DependencyProperty.Register("Text", typeof(string), typeof(BreadCrumb),	new FrameworkPropertyMetadata("DefaultCrumb", FrameworkPropertyMetadataOptions.None,new PropertyChangedCallback(OnTextChanged)));
		#endregion
		public BreadCrumb()
		{
			// Set before InitializeComponent so bindings in the XAML resolve against this
			// control's own properties.
			DataContext	= this;
			InitializeComponent();
		}
		#region CLR Accessors
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Value already set to proper type")]
		public Visibility ShowRoot
		{
			get => (Visibility)GetValue(ShowRootProperty);
			set => SetValue(ShowRootProperty, value);
		}
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Value already set to proper type")]
		public Visibility ShowChevron
		{
			get => (Visibility)GetValue(ShowChevronProperty);
			set => SetValue(ShowChevronProperty, value);
		}
		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}
		#endregion
		#region Property callbacks
		private static void OnShowRootChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The name passed on is the registered name, which matches the CLR accessor, so
			// listeners see "ShowRoot" and the other names as plain property names.
			if (d is BreadCrumb bC)
			{
					bC.OnPropertyChanged(e.Property.Name);
				
			}
		}
		private static void OnShowChevronChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is BreadCrumb bC)
			{
				bC.OnPropertyChanged(e.Property.Name);

			}
		}
		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is BreadCrumb bC)
			{
				bC.OnPropertyChanged(e.Property.Name);

			}
		}
		#endregion
	}
}
