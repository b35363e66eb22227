/*
 * Offers commands to clear and download internal RAM, plus a clear-required flag.
 */
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    public interface IInternalRam
    {
        ICommand ClearRam { get; }

        bool ClearRamRequired { get; }

        ICommand DownloadRam { get; }
    }
}
