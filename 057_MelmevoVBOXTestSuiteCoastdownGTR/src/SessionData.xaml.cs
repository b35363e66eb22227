/*
 * Code-behind for the SessionData user control; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    /// <summary>
    /// Interaction logic for SessionData.xaml
    /// </summary>
    public partial class SessionData : UserControl
    {
        #region Constructor

        public SessionData()
        {
            this.InitializeComponent();
        }

        #endregion Constructor
    }
}
