/*
 * Page code-behind whose constructor only loads its markup-defined content.
 */
namespace Melmevo.SetupUI.MIM01
{
	public partial class ChannelsPage
	{
		public ChannelsPage()
		{
			this.InitializeComponent();
		}
	}
}
