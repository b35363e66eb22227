/*
 * Code-behind that only loads the XAML for the list of serial channels to send over.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SendOverSerialChannelsListControl.xaml
    /// </summary>
    public partial class SendOverSerialChannelsListControl : UserControl
    {
        public SendOverSerialChannelsListControl()
        {
            InitializeComponent();
        }               
    }
}
