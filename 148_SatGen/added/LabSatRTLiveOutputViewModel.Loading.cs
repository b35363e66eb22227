using System;
using System.Threading.Tasks;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen;

partial class LabSatRTLiveOutputViewModel
{
    /// <summary>
    /// The satellites the output sends now (all constellations).
    /// </summary>
    public int TotalSatCount => output.TotalSatCount;

    /// <summary>
    /// The length of the scenario being output.
    /// </summary>
    public TimeSpan OutputDuration => EditedScenario.SimulationLength;

    /// <summary>
    /// Waits (without blocking the constructor) until the output's simulation has prepared and runs, then fills
    /// the live satellite lists and starts the header's progress preview, which real progress then stops.
    /// </summary>
    private async Task StartLoadingAsync()
    {
        do
        {
            await Task.Delay(ResourceArrays.GetInt32(65));
        }
        while (!cancellationTokenSource.IsCancellationRequested && output.SimulationState < SimulationState.Running);

        if (cancellationTokenSource.IsCancellationRequested || output.SimulationState >= SimulationState.Stopping)
        {
            return;
        }

        UpdateVisibleSatellites();
        previewOutputTimer.Start();
    }
}
