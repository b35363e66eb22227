/*
 * Code-behind for the deceleration test view; its constructor only loads the XAML markup.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    [PluginView(ProductIdentifier = "BAC")]
    public partial class DecelerationTest
    {
        #region Constructors

        public DecelerationTest()
            : base()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
