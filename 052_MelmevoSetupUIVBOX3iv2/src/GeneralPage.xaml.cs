/*
 * Code-behind for the general page user control; it only loads its XAML, so all behaviour comes
 * from the markup and its bindings.
 */
using System.Windows;
using System.Windows.Controls;

using Melmevo.DataSource;
using Melmevo.DataSource.Win;
using Melmevo.VBox.Setup;
using Melmevo.Windows;
using ResourcesString = Melmevo.VBox.Setup.Properties.GeneralPage;
using ResourcesVbox3iStreamingPro = Melmevo.VBox.Setup.Properties.Vbox3iStreamingPro;
using ResourcesGeneralControl = Melmevo.VBox.Setup.Properties.GeneralControl;
using InfoOnlyResources = Melmevo.SetupUI.VBOX3iv2.Properties.InformationOnlyResources;
using Melmevo.Core.DeviceProperties;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for GeneralPage.xaml
    /// </summary>
    public partial class GeneralPage : UserControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralPage"/> class.
        /// </summary>
        public GeneralPage()
        {
            // Must run first in the constructor; named elements from the XAML stay null until it
            // returns.
            InitializeComponent();
        }
        #endregion
    }
}
