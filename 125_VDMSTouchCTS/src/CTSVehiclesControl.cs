namespace VDMSTouchCTS
{
    using System.Windows.Controls;

    /// <summary>
    /// Class used to interact with the Cts vehicles control
    /// </summary>
    public partial class CTSVehiclesControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the CTSVehiclesControl class
        /// </summary>
        public CTSVehiclesControl()
        {
            // Loads the vehicle selector, its New, Copy and Delete buttons, and the tabs.
            this.InitializeComponent();
        }
    }
}
