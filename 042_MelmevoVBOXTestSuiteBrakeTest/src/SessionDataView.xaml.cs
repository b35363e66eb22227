/*
 * Code-behind for a user control whose content is defined entirely in its XAML markup.
 */
namespace Melmevo.VBOXTestSuite.BrakeTest
{
    using System.Windows.Controls;

    using Melmevo.Core;

    /// <summary>
    /// Interaction logic for SessionDataView.xaml
    /// </summary>
    public partial class SessionDataView : UserControl
    {
        public SessionDataView()
        {
            InitializeComponent();
        }
    }
}
