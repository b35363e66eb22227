using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.R117Test
{
	/// <summary>
	///   Interaction logic for Setting.xaml
	/// </summary>
	public partial class Setting : UserControl
	{
		/// <summary>Initializes a new instance of the <see cref="Setting" /> class.</summary>
		public Setting() => InitializeComponent();
	}
}
