using System.Windows;
using System.Windows.Controls;

namespace VBOXTestSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for ServerAndPortInputBox.xaml
    /// </summary>
    public partial class ServerAndPortInputBox : Window
    {
        /// <summary>
        /// Constructor of ServerAndPortInputBox
        /// </summary>
        public ServerAndPortInputBox()
        {
            // Loads the XAML layout for the server and port fields. It must run before any named
            // element is used.
            this.InitializeComponent();
        }
    }
}
