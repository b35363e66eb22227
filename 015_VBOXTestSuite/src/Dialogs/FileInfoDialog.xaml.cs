using System.Windows;

namespace VBOXTestSuite.Dialogs
{
	/// <summary>
	/// Interaction logic for FileInfo.xaml
	/// </summary>
	public partial class FileInfo : Window
	{
		/// <summary>
		/// The constructor only loads the window's XAML markup.
		/// </summary>
		public FileInfo()
		{
			InitializeComponent();
		}
	}
}
