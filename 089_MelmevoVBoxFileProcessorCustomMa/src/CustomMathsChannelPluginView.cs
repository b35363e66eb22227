using System.Windows.Controls;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.CustomMathsChannelPlugin
{
  [VBoxFileProcessorPluginUI(ProductIdentifier = "AAI")]
  public sealed partial class CustomMathsChannelPluginView : UserControl
  {
    /// <summary>
    /// Registered through the attribute as the plug-in UI for product code AAI only.
    /// </summary>
    public CustomMathsChannelPluginView()
    {
      // The pack URI must match the assembly name and XAML path, or loading fails at runtime.
      this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.CustomMathsChannelPlugin;component/custommathschannelpluginview.xaml");
    }
  }
}
