/*
 * Provides the WPF view for the channel filter, tagged with the product identifier "AAA", and
 * loads its layout from a packaged XAML resource.
 */
using System.Windows.Controls;

using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.ChannelsFilterPlugin
{
  [VBoxFileProcessorPluginUIAttribute(ProductIdentifier = "AAA")]
  public sealed partial class ChannelsFilterPluginView : UserControl
  {
    public ChannelsFilterPluginView()
    {
      // The assembly;component form of this URI points at the XAML resource compiled into the
      // plugin assembly.
      this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.ChannelsFilterPlugin;component/channelsfilterpluginview.xaml");
    }
  }
}
