namespace VDMSTouchCTS
{
    using System.Windows.Controls;

    /// <summary>
    /// A class for handling CTS general control
    /// </summary>
    public partial class CTSGeneralPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the CTSGeneralPage class
        /// </summary>
        public CTSGeneralPage()
        {
            // Loads Load and Save buttons above the general settings control.
            this.InitializeComponent();
        }
    }
}
