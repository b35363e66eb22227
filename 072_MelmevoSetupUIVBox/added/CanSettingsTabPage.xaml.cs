namespace Melmevo.SetupUI.VBox
{
    using System.Windows.Controls;

    /// <summary>
    /// The CanSettingsTabPage that the CAN control places by name; the view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class CanSettingsTabPage : UserControl
    {
        public CanSettingsTabPage()
        {
            this.InitializeComponent();
        }
    }
}
