using System.Windows.Controls;
using Melmevo.VBox.Setup; // the module contract's namespace in this generation (was Melmevo.Setup.ModulesContract)

namespace Melmevo.SetupUI.IMU04
{
    /// <summary>
    /// Interaction logic for GeneralControl.xaml
    /// </summary>
    public partial class GeneralControl : UserControl
    {
        /// <summary>
        /// Holds connection, module information, language and unit choices for the module.
        /// </summary>
        public GeneralControl()
        {
            InitializeComponent();
        }
    }
}
