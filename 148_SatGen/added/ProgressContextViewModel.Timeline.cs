using Melmevo.SatGen.Core;

abstract partial class ProgressContextViewModel
{
    /// <summary>
    /// A progress page built on the timeline view model: its simulation and its output view model.
    /// </summary>
    protected ProgressContextViewModel(SimulationTimelineViewModel viewModel) : this(viewModel.Simulation, viewModel.OutputViewModel)
    {
    }
}
