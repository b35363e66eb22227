/*
 * WPF window whose constructor only loads its XAML-defined layout through InitializeComponent,
 * with no further code-behind logic of its own.
 */
using System.Windows;
using QuaneniaSoftware.Windows;
using QuaneniaSoftware.Windows.Themes;
using Melmevo.WPF.Utilities;

namespace VBOXTestSuite.Dialogs
{
	/// <summary>
	/// Interaction logic for ExtensionInstallationDialog.xaml
	/// </summary>
	public partial class ExtensionInstallationDialog : Window
	{
		public ExtensionInstallationDialog()
		{
			InitializeComponent();
		}
	}
}
