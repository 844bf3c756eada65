/*
 * Icon control that binds its XAML to itself and holds no other logic.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Tools.TORDENEX
{
	public partial class ComboBoxArrowIcon : UserControl
	{
		public ComboBoxArrowIcon()
		{
			DataContext = this;
			InitializeComponent();
		}
	}
}
