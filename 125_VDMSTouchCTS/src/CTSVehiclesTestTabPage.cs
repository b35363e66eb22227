namespace VDMSTouchCTS
{
    using System.Windows.Controls;

    /// <summary>
    /// A class for handling the CTS Vehicles Test Tab Pager
    /// </summary>
    public partial class CTSVehiclesTestTabPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the CTSVehiclesTestTabPage Class
        /// </summary>
        public CTSVehiclesTestTabPage()
        {
            // Loads start gate, distance, tolerance and drift spinners with the track diagram.
            this.InitializeComponent();
        }
    }
}
