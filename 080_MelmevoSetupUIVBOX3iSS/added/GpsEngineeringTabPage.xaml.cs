namespace Melmevo.SetupUI.VBOX3iSS
{
    using System.Windows.Controls;

    /// <summary>
    /// The GpsEngineeringTabPage that the UI's views place by name; the view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class GpsEngineeringTabPage : UserControl
    {
        public GpsEngineeringTabPage()
        {
            this.InitializeComponent();
        }
    }
}
