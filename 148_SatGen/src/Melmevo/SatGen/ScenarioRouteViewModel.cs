using System.ComponentModel;

using Melmevo.SatGen.Core;
using Melmevo.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// A ViewModel for a scenario route.
    /// </summary>
    internal class ScenarioRouteViewModel : ContextItemViewModel
    {
        private readonly ImportScenarioRouteViewModel importScenarioRouteViewModel;
        private readonly MapScenarioRouteViewModel mapScenarioRouteViewModel;
        private readonly ScriptScenarioRouteViewModel scriptScenarioRouteViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScenarioRouteViewModel" /> class.
        /// </summary>
        /// <param name="simulationModel">The simulation model.</param>
        /// <param name="outputViewModel">The output view model.</param>
        /// <param name="importScenarioRouteViewModel">The Import Scenario Route ViewModel.</param>
        /// <param name="mapScenarioRouteViewModel">The Map Scenario Route ViewModel.</param>
        /// <param name="scriptScenarioRouteViewModel">The Script Scenario Route ViewModel.</param>
        public ScenarioRouteViewModel(SimulationModel simulationModel, OutputViewModel outputViewModel, ImportScenarioRouteViewModel importScenarioRouteViewModel, MapScenarioRouteViewModel mapScenarioRouteViewModel, ScriptScenarioRouteViewModel scriptScenarioRouteViewModel)
            : base(simulationModel, outputViewModel)
        {
            // Each sub view model is stored as given, with no null check, and handed out by its
            // matching property.
            this.importScenarioRouteViewModel = importScenarioRouteViewModel;
            this.mapScenarioRouteViewModel = mapScenarioRouteViewModel;
            this.scriptScenarioRouteViewModel = scriptScenarioRouteViewModel;
        }

        /// <summary>
        /// Get a value indicating whether the Scenario can be edited.
        /// </summary>
        public bool CanEdit => this.EditedScenario.CanEdit;

        /// <summary>
        /// Gets the current editing mode.
        /// </summary>
        public EditorMode EditorMode => this.EditedScenario.EditorMode;

        /// <summary>
        /// Gets the Import Scenario Route ViewModel.
        /// </summary>
        public ImportScenarioRouteViewModel ImportScenarioRouteViewModel => this.importScenarioRouteViewModel;

        /// <summary>
        /// Gets the Map Scenario Route ViewModel.
        /// </summary>
        public MapScenarioRouteViewModel MapScenarioRouteViewModel => this.mapScenarioRouteViewModel;

        /// <summary>
        /// Gets the Script Scenario Route ViewModel.
        /// </summary>
        public ScriptScenarioRouteViewModel ScriptScenarioRouteViewModel => this.scriptScenarioRouteViewModel;

        /// <summary>
        /// CanEdit and EditorMode read straight through to EditedScenario and raise nothing
        /// themselves, so matching changes on the scenario are re-raised here for bindings on this
        /// view model.
        /// </summary>
        protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Base handling runs first, so its reactions to the change happen before this class
            // raises anything.
            base.EditedScenario_PropertyChanged(sender, e);
            string propertyName = e.PropertyName;
            // Only these two looked-up names are forwarded; any other property name produces no
            // notification from this class.
            if (propertyName == StringLookup.LookupString(21365))
            {
                // The name is passed on unchanged, so listeners see the scenario's own property
                // name, and the invoke mode comes from a resource value.
                this.OnPropertyChangedUI(StringLookup.LookupString(21365), (InvokeMode)ResourceArrays.GetInt32(3));
            }
            else if (propertyName == StringLookup.LookupString(21417))
            {
                this.OnPropertyChangedUI(StringLookup.LookupString(21417), (InvokeMode)ResourceArrays.GetInt32(3));
            }
        }
    }
}
