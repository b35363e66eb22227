namespace VDMSTouchCTS
{
    using System.Windows.Controls;
    /// <summary>
    /// Class that defines CTSVinControl
    /// </summary>
    public partial class CTSVinControl : UserControl
    {
        /// <summary>
        ///  Initializes a new instance of the CTSVinControl Class
        /// </summary>
        public CTSVinControl()
        {
            // Loads the three VIN tabs: ECU, OBD request and VIN extraction.
            this.InitializeComponent();
        }
    }
}
