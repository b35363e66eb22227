using Melmevo.SatGen.Core;

internal partial class SimulationTimelineViewModel
{
    /// <summary>The program's dispatcher service (UI thread, CPU load).</summary>
    public IApplicationService ApplicationService => ViewModelLocator.Get<IApplicationService>();

    /// <summary>The output that the output view model runs.</summary>
    public BaseOutput EditedOutput => outputBlockVM.ActiveOutput;

    internal SimulationModel Simulation => simulation;

    internal OutputViewModel OutputViewModel => outputBlockVM;
}
