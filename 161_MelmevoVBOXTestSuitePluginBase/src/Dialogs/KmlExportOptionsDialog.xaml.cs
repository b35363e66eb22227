/*
 * Code-behind for the KML export options window. Its constructor only loads the XAML-defined
 * layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Melmevo.WPF.Utilities;
namespace Melmevo.VBOXTestSuite.PluginBase.Dialogs
{


    /// <summary>
    /// KmlExportOptionsDialog.xaml
    /// </summary>
    public partial class KmlExportOptionsDialog
    {
        public KmlExportOptionsDialog()
        {
            InitializeComponent();
        }
    }
}
