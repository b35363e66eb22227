/*
 * Code-behind for the Setting user control; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        #region Constructor

        public Setting()
        {
            this.InitializeComponent();
        }

        #endregion Constructor
    }
}
