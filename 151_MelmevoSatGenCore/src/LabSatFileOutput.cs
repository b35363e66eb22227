/*
 * Writes a LabSat simulation to a file and reports the scenario's output file path on completion.
 */
namespace Melmevo.SatGen.Core
{
  using Melmevo.Gnss.SatGen;

  public class LabSatFileOutput : BaseLabSatOutput<LabSatOutputParameters>, IFileOutput
  {
    internal LabSatFileOutput(LabSatOutputParameters parameters)
      : base(parameters)
    {
    }

    public string OutputFilePath
      => this.ScenarioSimulation.Scenario.OutputFilePath;

    protected override void OnOutputStarted(OutputStartedEventArgs e)
    {
      // Turns satellite count limiting off before the base raises the started event.
      this.ScenarioSimulation.SatCountLimitMode = SatCountLimitMode.Off;

      base.OnOutputStarted(e);
    }

    protected override void OnScenarioSimulationCompleted(object sender, SimulationCompletedEventArgs e)
    {
      this.OnOutputCompleted(this, new OutputCompletedEventArgs(e, this.OutputFilePath));
    }
  }
}
