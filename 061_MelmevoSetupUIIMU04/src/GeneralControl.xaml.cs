using System.Windows.Controls;
using Melmevo.Setup.ModulesContract;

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
