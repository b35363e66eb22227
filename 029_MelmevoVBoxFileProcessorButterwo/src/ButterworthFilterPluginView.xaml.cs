/*
 * Code-behind for the Butterworth filter plugin's view: a WPF UserControl tagged with the same
 * product identifier as its view model. Its constructor passes the component path of its XAML to
 * LoadViewFromUri.
 */
namespace Melmevo.VBoxFileProcessor.ButterworthFilterPlugin
{
    using Melmevo.WPF.Controls;

    /// <summary>
    /// Interaction logic for ButterworthFilterPluginView.xaml
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAF")]
    public sealed partial class ButterworthFilterPluginView : System.Windows.Controls.UserControl
    {
        #region Public Constructor   
        public ButterworthFilterPluginView()
        {
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.ButterworthFilterPlugin;component/butterworthfilterpluginview.xaml");
        }
        #endregion
    }
}
