/*
 * Declares the code-behind for the VIN test case: a page control and three tab page controls for
 * ECU identification, OBD request and VIN extraction. Each constructor only loads its XAML layout,
 * and no state or behavior is added here.
 */
using Melmevo.WPF.Controls;
using System.Windows;
using System.Windows.Controls;

namespace VDMSTouchCTS
{
    #region Test Case VIN
    #region Page
    /// <summary>
    /// Interaction logic for CTSVinPage.xaml
    /// </summary>
    public partial class CTSVinPage : UserControl
    {
        public CTSVinPage()
        {
            // InitializeComponent builds the control's element tree from its XAML, and named
            // elements can't be used before this call.
            InitializeComponent();
        }
    }
    #endregion
    #endregion

    #region Tab Pages
    #region Ecu Identification Tab
    /// <summary>
    /// Interaction logic for CTSVinEcuTabPage.xaml
    /// </summary>
    public partial class CTSVinEcuTabPage : UserControl
    {
        public CTSVinEcuTabPage()
        {
            InitializeComponent();
        }
    }
    #endregion

    #region OBD Request Tab
    /// <summary>
    /// Interaction logic for CTSVinObdRequestTabPage.xaml
    /// </summary>
    public partial class CTSVinObdRequestTabPage : UserControl
    {
        public CTSVinObdRequestTabPage()
        {
            InitializeComponent();
        }
    }
    #endregion

    #region Vin Extraction Tab
    /// <summary>
    /// Interaction logic for CTSVinVinExtractionTabPage.xaml
    /// </summary>
    public partial class CTSVinVinExtractionTabPage : UserControl
    {
        public CTSVinVinExtractionTabPage()
        {
            InitializeComponent();
        }
    }
    #endregion  
    #endregion
}
