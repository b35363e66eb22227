namespace Melmevo.SatGen.Core;

public partial class SimulationModel
{
    private Scenario? loadedScenario;

    /// <summary>The scenario as last opened or saved (the edited one is compared with it).</summary>
    public Scenario? LoadedScenario
    {
        get => this.loadedScenario;
        set
        {
            this.loadedScenario = value;
            this.OnPropertyChanged(nameof(this.LoadedScenario));
        }
    }
}
