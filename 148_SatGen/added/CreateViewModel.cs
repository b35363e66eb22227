using Melmevo.SatGen.Core;

/// <summary>
/// The "Create" context tab, shown after the route, almanac and satellite tabs, where the edited
/// scenario's output is set up and queued.
/// </summary>
internal class CreateViewModel : ContextItemViewModel
{
    public CreateViewModel(SimulationModel simulation, OutputViewModel simulationContext) : base(simulation, simulationContext)
    {
        this.Header = Melmevo.SatGen.Properties.Resources.ContextPanel_Create;
    }
}
