using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for VBoxAdasPortsControl.xaml
    /// </summary>
    public partial class VBoxAdasPortsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VBoxAdasPortsControl"/> class.
        /// </summary>
        public VBoxAdasPortsControl()
        {
            // Builds the controls declared in the XAML; this control has no code logic of its own.
            this.InitializeComponent();
        }
    }
}
