/*
 * Code-behind for the SessionData WPF user control; it only loads the XAML-defined component.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    /// <summary>
    /// Interaction logic for SessionData.xaml
    /// </summary>
    public partial class SessionData : UserControl
    {
        public SessionData()
        {
            InitializeComponent();
        }
    }
}
