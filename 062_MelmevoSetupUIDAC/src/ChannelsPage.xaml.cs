using System.Windows.Controls;

namespace Melmevo.SetupUI.DAC
{
    /// <summary>
    /// Interaction logic for ChannelsPage.xaml
    /// </summary>
    public partial class ChannelsPage : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelsPage"/> class.
        /// </summary>
        public ChannelsPage()
        {
            // Hosts a ChannelsControl beneath a title bar with Load and Save buttons.
            InitializeComponent();
        }

        #endregion
    }
}
