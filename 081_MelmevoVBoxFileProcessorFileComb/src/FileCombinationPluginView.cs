/*
 * A WPF user control, tagged with a plugin UI attribute, whose constructor passes its XAML
 * resource path to LoadViewFromUri.
 */
using Melmevo.WPF.Controls;
using System.Windows.Controls;

namespace Melmevo.VBoxFileProcessor.FileCombinationPlugin
{
    [VBoxFileProcessorPluginUIAttribute(ProductIdentifier = "AAH")]
    public sealed partial class FileCombinationPluginView : UserControl
    {
        /// <summary>
        /// The path points to a XAML resource inside this control's own assembly.
        /// </summary>
        public FileCombinationPluginView()
        {
            //Load the View
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.FileCombinationPlugin;component/filecombinationpluginview.xaml");
        }
    }
}
