using Melmevo.SatGen.Core;

/// <summary>
/// The graphs panel's view model (the speed and elevation profiles, <see cref="GraphType"/>), which
/// the shell exposes to its view; the graphs view draws its plot itself.
/// </summary>
internal class GraphViewModel : ScenarioEditorViewModel
{
    public GraphViewModel(SimulationModel simulation) : base(simulation)
    {
    }
}
