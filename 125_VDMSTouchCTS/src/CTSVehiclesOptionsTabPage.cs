namespace VDMSTouchCTS
{
    using System.Windows.Controls;

    /// <summary>
    /// A class for managing the CTSVehicles Options Tab page
    /// </summary>
    public partial class CTSVehiclesOptionsTabPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the CTSVehiclesOptionsTabPage Class
        /// </summary>
        public CTSVehiclesOptionsTabPage()
        {
            // Loads the vehicle name box and the VIN entry group from XAML.
            this.InitializeComponent();
        }
    }
}
