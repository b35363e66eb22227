/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to build the
 * content declared in XAML.
 */
using Melmevo.MVVM;
using Melmevo.SetupUI.VBOX3i.Properties;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
	/// <summary>
	/// Interaction logic for LoggingControl.xaml
	/// </summary>
	public partial class LoggingControl : UserControl
	{
		public LoggingControl()
		{
			InitializeComponent();
		}
	}
}
