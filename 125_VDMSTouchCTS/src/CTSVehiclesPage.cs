namespace VDMSTouchCTS
{
    using System.Windows.Controls;

    /// <summary>
    /// A class to manage the CTS Vehicles Page user control
    /// </summary>
    public partial class CTSVehiclesPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the CTSVehiclesPage class
        /// </summary>
        public CTSVehiclesPage()
        {
            // Loads Load and Save buttons above the vehicles control.
            this.InitializeComponent();
        }
    }
}
