using System.Windows;
using Melmevo.WPF.Utilities;

namespace VBOXTestSuite.Dialogs
{
	/// <summary>
	/// Interaction logic for MergeFileSelectorWithLeapTime.xaml
	/// </summary>
	public partial class MergeFileSelectorWithLeapTime : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML defined for this window.
		/// </summary>
		public MergeFileSelectorWithLeapTime()
		{
			InitializeComponent();
		}
	}
}
