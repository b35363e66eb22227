using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.R117Test
{
	/// <summary>Interaction logic for SessionData.xaml</summary>
	public partial class SessionData : UserControl
	{
		/// <summary>Initializes a new instance of the <see cref="SessionData" /> class.</summary>
		public SessionData() => InitializeComponent();
	}
}
