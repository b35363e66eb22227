namespace VDMSTouchCTS
{
    using System.Windows.Controls;
    using Melmevo.WPF.Controls;

    /// <summary>
    /// Class used to interact with CTS general control
    /// </summary>
    public partial class CTSGeneralControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the CTSGeneralControl class
        /// </summary>
        public CTSGeneralControl()
        {
            // Loads the unit selections and the elevation mask spinner from XAML.
            this.InitializeComponent();
        }
    }
}
