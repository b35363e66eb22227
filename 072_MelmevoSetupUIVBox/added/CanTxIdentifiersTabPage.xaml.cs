namespace Melmevo.SetupUI.VBox
{
    using System.Windows.Controls;

    /// <summary>
    /// The CanTxIdentifiersTabPage that the CAN control places by name; the view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class CanTxIdentifiersTabPage : UserControl
    {
        public CanTxIdentifiersTabPage()
        {
            this.InitializeComponent();
        }
    }
}
