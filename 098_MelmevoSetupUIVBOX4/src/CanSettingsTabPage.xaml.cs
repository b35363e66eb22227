using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for CanSettingsTabPage.xaml
    /// </summary>
    public partial class CanSettingsTabPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CanSettingsTabPage" /> class.
        /// </summary>
        public CanSettingsTabPage()
        {
            // This page only loads its XAML; its behaviour comes from bindings.
            InitializeComponent();
        }
    }
}
