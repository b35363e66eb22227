using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    /// <summary>
    /// Interaction logic for TriggerBrakeTest
    /// </summary>
    [PluginViewAttribute(ProductIdentifier = "BAH")]
    public partial class TriggerBrakeTest : UserControl
    {
        #region contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerBrakeTest"/> class.
        /// </summary>
        public TriggerBrakeTest()
        {
            // Only loads the XAML, which holds an empty DashboardArea border. PluginViewAttribute
            // registers this view for its product identifier.
            this.InitializeComponent();
        }

        #endregion
    }
}
