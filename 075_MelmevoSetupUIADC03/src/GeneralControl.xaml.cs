namespace Melmevo.SetupUI.ADC03
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for GeneralControl.xaml
    /// </summary>
    public partial class GeneralControl : UserControl
    {
        /// <summary>
        /// Holds the connection, module information, language and units panels.
        /// </summary>
        public GeneralControl()
        {
            this.InitializeComponent();
        }
    }
}
