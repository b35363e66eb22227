using System.Linq;

namespace Melmevo.SatGen;

/// <summary>
/// The LabSat real-time page's access to the program: the timeline view model that holds the output being
/// edited and its satellite groups, and whether the licence lets the user change the satellite count limit mode.
/// </summary>
internal sealed class LabSatClassicViewModel
{
    private static LabSatClassicViewModel instance;

    private LabSatClassicViewModel()
    {
    }

    public static LabSatClassicViewModel Instance => instance ??= new LabSatClassicViewModel();

    public SimulationTimelineViewModel ViewModel => ViewModelLocator.Get<SimulationTimelineViewModel>();

    /// <summary>
    /// The satellite count limit modes belong to real-time output, so the dongle's real-time feature decides;
    /// it can change while an output runs (the dongle is unplugged).
    /// </summary>
    public bool CanChangeSatelliteCountLimitMode => ViewModelLocator.Features.Contains(Feature.RealTime);
}
