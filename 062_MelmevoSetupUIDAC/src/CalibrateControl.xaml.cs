using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melmevo.SetupUI.DAC
{
    /// <summary>
    /// Interaction logic for CalibrateControl.xaml
    /// </summary>
    public partial class CalibrateControl : UserControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrateControl"/> class.
        /// </summary>
        public CalibrateControl()
        {
            // The XAML defines only an empty grid, so this control shows nothing until content is
            // added to its layout.
            InitializeComponent();
        }
        #endregion
    }
}
