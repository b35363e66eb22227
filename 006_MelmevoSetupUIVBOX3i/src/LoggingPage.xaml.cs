/*
 * Code-behind for a WPF user control with no logic beyond its constructor, which builds the
 * control's XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.WPF.Utilities;
using Melmevo.VBox.Setup;
using Melmevo.MVVM;

namespace Melmevo.SetupUI.VBOX3i
{
	/// <summary>
	/// Interaction logic for LoggingPage.xaml
	/// </summary>
	public partial class LoggingPage : UserControl
	{
		public LoggingPage()
		{
			InitializeComponent();
		}
	}
}
