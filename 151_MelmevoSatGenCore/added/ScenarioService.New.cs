namespace Melmevo.SatGen.Core
{
    public partial class ScenarioService
    {
        /// <summary>
        /// Replaces the edited scenario with a new one (the settings' defaults), starting at the given time and
        /// lasting the given length where they are given; it starts unchanged.
        /// </summary>
        public void NewScenario(DateTime? simulationTime = null, TimeSpan? simulationLength = null)
        {
            var scenario = new Scenario();
            if (simulationTime.HasValue)
            {
                scenario.SimulationTime = simulationTime.Value;
            }

            if (simulationLength.HasValue)
            {
                scenario.SimulationLength = simulationLength.Value;
            }

            EditedScenario = scenario;
            EditedScenario.AcceptChanges();
        }

        /// <summary>
        /// The scenario a run is made from: a copy of the given one (through the scenario file form), so that
        /// editing goes on without changing the run, and the run may dispose it.
        /// </summary>
        internal static Scenario Prepare(Scenario scenario)
            => SerializeAndDeserialize(scenario) ?? throw new InvalidOperationException("The scenario could not be copied for the run.");
    }
}
