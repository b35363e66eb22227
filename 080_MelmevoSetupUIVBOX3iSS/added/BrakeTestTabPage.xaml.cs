namespace Melmevo.SetupUI.VBOX3iSS
{
    using System.Windows.Controls;

    /// <summary>
    /// The BrakeTestTabPage that the UI's views place by name; the view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class BrakeTestTabPage : UserControl
    {
        public BrakeTestTabPage()
        {
            this.InitializeComponent();
        }
    }
}
