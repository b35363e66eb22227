using System.Windows.Controls;
using Melmevo.Utilities.WPF;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
    /// <summary>
    /// Represent the lane keep test condition setting container.
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Setting"/> class.
        /// </summary>
        public Setting()
        {
            // Loads the XAML-defined layout for the settings page.
            this.InitializeComponent();
        }
    }
}
