using System.Collections.ObjectModel;

namespace Melmevo.WPF.Controls.CAN.Controls.SignalSelection
{
    public interface ISelectedSignalsViewModel
    {
        ObservableCollection<SelectedSignalViewModel> SelectedSignals { get; }

        ObservableCollection<SelectedSignalViewModel> SelectedMultiplexors { get; }
    }
}
