/*
 * Declares ClickableToolTip, a ResourceDictionary in the global namespace whose constructor only
 * calls the base, plus two internal types: a struct of two uint fields and a two-value enum.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;

public partial class ClickableToolTip : ResourceDictionary
{
    public ClickableToolTip() : base()
    {
    }
}

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// ComVisible(false) keeps this struct out of COM type exports.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal struct StorageITSControlData
    {
        public uint cdwControlData;
        public uint adwControlData;
    };

    internal enum StorageECompactionLev
    {
        COMPACT_DATA = 0,
        COMPACT_DATA_AND_PATH = 1
    }

}
