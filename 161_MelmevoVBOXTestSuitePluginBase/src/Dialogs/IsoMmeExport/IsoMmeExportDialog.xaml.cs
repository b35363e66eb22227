using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Dialogs.IsoMmeExport
{
    /// <summary>
    /// Code-behind for the ISO-MME export configuration dialog.
    /// The user picks scenario + target, optionally overrides NameTOB2,
    /// and maps recorder channels to ISO-MME channel names.
    /// </summary>
    public partial class IsoMmeExportDialog
    {
        /// <summary>
        /// Holds no logic of its own. IsoMmeExportDialogViewModel names this window as its view.
        /// </summary>
        public IsoMmeExportDialog()
        {
            InitializeComponent();
        }
    }
}
