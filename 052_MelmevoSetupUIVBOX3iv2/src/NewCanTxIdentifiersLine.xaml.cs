using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for NewCanTxIdentifiersLine.xaml
    /// </summary>
    public partial class NewCanTxIdentifiersLine : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewCanTxIdentifiersLine"/> class.
        /// </summary>
        public NewCanTxIdentifiersLine()
        {
            // Builds the controls declared in the XAML; this line has no code logic of its own.
            this.InitializeComponent();
        }
    }
}
