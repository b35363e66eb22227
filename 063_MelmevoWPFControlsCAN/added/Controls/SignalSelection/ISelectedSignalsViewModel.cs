using System.Collections.ObjectModel;

namespace Melmevo.WPF.Controls.CAN.Controls.SignalSelection
{
    /// <summary>
    /// The view model of the selected signals view, as the application's services provide it.
    /// </summary>
    public interface ISelectedSignalsViewModel
    {
        /// <summary>Gets the signals the view lists.</summary>
        ObservableCollection<SelectedSignalViewModel> SelectedSignals { get; }
    }
}
