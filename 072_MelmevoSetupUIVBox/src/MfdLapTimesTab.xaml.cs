/*
 * Code-behind for a tab whose only code is a constructor that loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for MfdLapTimesTab.xaml
    /// </summary>
    public partial class MfdLapTimesTab
    {
        #region Constructor
        public MfdLapTimesTab()
        {
            InitializeComponent();
        }
        #endregion
    }
}
