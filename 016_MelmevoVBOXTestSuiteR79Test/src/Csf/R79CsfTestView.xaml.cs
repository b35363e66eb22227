/*
 * Code-behind for the test's WPF view, registered as a plugin view for product identifier BXR,
 * which only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.R79Test.Properties;

namespace Melmevo.VBOXTestSuite.R79Test.Csf
{
	[PluginView(ProductIdentifier = "BXR")]
	public partial class R79CsfTestView : UserControl
	{
		public R79CsfTestView()
		{
			this.InitializeComponent();
		}
	}
}
