using System.Windows;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for DualAntennaTabPage.xaml
    /// </summary>
    public partial class DualAntennaTabPage
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DualAntennaTabPage()
        {
            // Named controls from the XAML exist only after this call returns.
            this.InitializeComponent();
        }
    }
}
