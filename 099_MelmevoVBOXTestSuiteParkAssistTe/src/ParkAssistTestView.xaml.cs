using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    /// <summary>
    /// Defines the UI look for Monitor Mode which is the UI while Demo/Online
    /// session are opened.
    /// </summary>
    [PluginViewAttribute(ProductIdentifier = "BAY")]
    public partial class ParkAssistTestView : UserControl
    {
        /// <summary>
        /// This view is registered under product identifier "BAY" and contains only an empty
        /// dashboard border.
        /// </summary>
        public ParkAssistTestView()
        {
            this.InitializeComponent();
        }
    }
}
