namespace Melmevo.SatGen
{
    partial class ImportScenarioRouteViewModel
    {
        /// <summary>
        /// The height profile is drawn from the scenario's altitudes when UseScenarioAltitude holds; the view
        /// re-reads it.
        /// </summary>
        private void RefreshGraph()
        {
            OnPropertyChangedUI(nameof(UseScenarioAltitude));
        }
    }
}
