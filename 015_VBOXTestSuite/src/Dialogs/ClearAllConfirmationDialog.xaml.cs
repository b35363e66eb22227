using System.Windows;
using QuaneniaSoftware.Windows.Themes;

namespace VBOXTestSuite.Dialogs
{
	/// <summary>
	/// Interaction logic for ClearAllConfirmationDialog.xaml
	/// </summary>
	public partial class ClearAllConfirmationDialog : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML defined for this window.
		/// </summary>
		public ClearAllConfirmationDialog()
		{
			InitializeComponent();
		}
	}
}
