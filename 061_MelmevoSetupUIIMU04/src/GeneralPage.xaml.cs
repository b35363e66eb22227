using System.Windows.Controls;

namespace Melmevo.SetupUI.IMU04
{
    /// <summary>
    /// Interaction logic for GeneralPage.xaml
    /// </summary>
    public partial class GeneralPage : UserControl
    {
        /// <summary>
        /// Page wrapping the general settings under a title with load and save buttons.
        /// </summary>
        public GeneralPage()
        {
            InitializeComponent();
        }
    }
}
