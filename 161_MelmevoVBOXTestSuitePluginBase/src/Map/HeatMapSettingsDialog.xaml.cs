/*
 * Whenever the image border is resized, hands the heat image and the border's current width and
 * height to the HeatMapSettingsViewModel in DataContext, then asks it to redraw the heat range.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// Interaction logic for HeatMapSettingsDialog.xaml
    /// </summary>
    public partial class HeatMapSettingsDialog : Window
    {
        public HeatMapSettingsDialog()
        {
            InitializeComponent();
            imgBorder.SizeChanged += ImgBorder_SizeChanged;
        }

        /// <summary>
        /// DataContext must already be a HeatMapSettingsViewModel, or each cast yields null.
        /// </summary>
        private void ImgBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            (this.DataContext as HeatMapSettingsViewModel).imgHeatRange = imgHeat;
            (this.DataContext as HeatMapSettingsViewModel).imgWidth = imgBorder.ActualWidth;
            (this.DataContext as HeatMapSettingsViewModel).imgHeight = imgBorder.ActualHeight;
            (this.DataContext as HeatMapSettingsViewModel).DrawHeatRange();


        }
    }
}
