namespace Melmevo.SetupUI.ADC03
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        /// <summary>
        /// Holds the baud rate, data format, mode, identifier and timer settings.
        /// </summary>
        public SettingsControl()
        {
            this.InitializeComponent();
        }
    }
}
