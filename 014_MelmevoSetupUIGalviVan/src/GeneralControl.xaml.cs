using Infralution.Localization.Wpf;
using Melmevo.Core;
using Melmevo.MVVM;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for GeneralControl.xaml
    /// </summary>
    public partial class GeneralControl : UserControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralControl"/> class.
        /// </summary>
        public GeneralControl()
        {
            // Builds the connection, units, language and receiver groups from the markup; named
            // elements are null before this call.
            InitializeComponent();
        }
        #endregion
    }
}
