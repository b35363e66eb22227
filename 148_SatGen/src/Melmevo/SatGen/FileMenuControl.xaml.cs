using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for FileMenuControl.xaml
    /// </summary>
    public partial class FileMenuControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; this control has no code-behind logic.
        /// </summary>
        public FileMenuControl()
        {
            this.InitializeComponent();
        }
    }
}
