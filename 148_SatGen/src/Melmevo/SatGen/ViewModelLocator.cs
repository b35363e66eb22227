/*
 * Sets up and tears down the application's SimpleIoc container. Register adds services in a set
 * order: services with no dependencies, then the maps library, the simulation model,
 * model-dependent services and finally the view models. Unregister disposes and removes them in
 * roughly reverse order, so view models are released while the model and services they were built
 * from are still registered. The static properties resolve from the container on each access, so
 * they only work between Register and Unregister. MapsViewModelLocator swaps in a tile-cache map
 * model for the maps library.
 */
using GalaSoft.MvvmLight.Ioc;

using Melmevo.SatGen.Core;

namespace Melmevo.SatGen
{
    partial class ViewModelLocator : Core.ViewModelLocator
    {
        #region Static Properties

        internal static IApplicationSettings Settings => Get<IApplicationSettings>();

        internal static Core.IApplicationService Dispatcher => Get<Core.IApplicationService>();

        /// <summary>
        /// Reads the feature list from the licence service on every access, so callers always see
        /// its current array.
        /// </summary>
        internal static Feature[] Features => Get<FeatureLicenseService>().Features;

        #endregion

        #region Public Methods

        public override void Register()
        {
            // Services and models with no dependencies
            RegisterIndependentServices();
            RegisterMapsLibrary();

            // Simulation level models
            RegisterSimulationModel();
            RegisterSimulationModelDependentServices();

            // Simulation level ViewModels
            SimpleIoc.Default.Register<RouteMapViewModel>(true);
            SimpleIoc.Default.Register<ScenarioRouteViewModel2>(true);
            SimpleIoc.Default.Register<ImportViewModel>(true);
            SimpleIoc.Default.Register<OutputViewModel>(true);
            SimpleIoc.Default.Register<SimulationTimelineViewModel>(true);
            SimpleIoc.Default.Register<ScriptEditorViewModel>(true);
            SimpleIoc.Default.Register<ShellViewModel>();
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<QueueViewModel>();
            SimpleIoc.Default.Register<GraphViewModel>();
            SimpleIoc.Default.Register<EditorViewModel>();
            SimpleIoc.Default.Register<ContextViewModel>();
            SimpleIoc.Default.Register<MapToolbarViewModel>();
            SimpleIoc.Default.Register<ScriptEditorViewModel2>();
            SimpleIoc.Default.Register<ImportSettingsViewModel>();
            SimpleIoc.Default.Register<ScenarioRouteViewModel>();
            SimpleIoc.Default.Register<AlmanacsViewModel>();
            SimpleIoc.Default.Register<SatellitesViewModel>();
            SimpleIoc.Default.Register<CreateViewModel>();
            SimpleIoc.Default.Register<TimelineViewModel>();
            SimpleIoc.Default.Register<WaypointOverviewViewModel>();
            SimpleIoc.Default.Register<AtmosphereSettingsViewModel>();
            SimpleIoc.Default.Register<MapScenarioRouteViewModel>();
            SimpleIoc.Default.Register<ScriptScenarioRouteViewModel>();
            SimpleIoc.Default.Register<ImportScenarioRouteViewModel>();
            // Registered last and created eagerly, so every type registered above can already be
            // resolved when it is built.
            SimpleIoc.Default.Register<ContextTabsViewModel>(true);
        }

        public override void Unregister()
        {
            // Disposed first, before any of the view models registered ahead of it.
            DisposeAndUnregister<ContextTabsViewModel>();
            DisposeAndUnregister<ImportScenarioRouteViewModel>();
            DisposeAndUnregister<ScriptScenarioRouteViewModel>();
            DisposeAndUnregister<MapScenarioRouteViewModel>();
            DisposeAndUnregister<AtmosphereSettingsViewModel>();
            DisposeAndUnregister<MapToolbarViewModel>();
            DisposeAndUnregister<ScriptEditorViewModel2>();
            DisposeAndUnregister<ImportSettingsViewModel>();
            DisposeAndUnregister<WaypointOverviewViewModel>();
            DisposeAndUnregister<TimelineViewModel>();
            DisposeAndUnregister<CreateViewModel>();
            DisposeAndUnregister<SatellitesViewModel>();
            DisposeAndUnregister<AlmanacsViewModel>();
            DisposeAndUnregister<ScenarioRouteViewModel>();
            DisposeAndUnregister<ContextViewModel>();
            DisposeAndUnregister<EditorViewModel>();
            DisposeAndUnregister<QueueViewModel>();
            DisposeAndUnregister<GraphViewModel>();
            DisposeAndUnregister<MainViewModel>();
            DisposeAndUnregister<ShellViewModel>();
            DisposeAndUnregister<OutputViewModel>();
            DisposeAndUnregister<ScriptEditorViewModel>();
            DisposeAndUnregister<ImportViewModel>();
            DisposeAndUnregister<SimulationTimelineViewModel>();
            DisposeAndUnregister<ScenarioRouteViewModel2>();
            DisposeAndUnregister<RouteMapViewModel>();
            // Services go after every view model, so each DisposeVM runs while the simulation
            // model and its services are still registered.
            UnregisterSimulationModelDependentServices();
            UnregisterSimulationModel();

            UnregisterMapsLibrary();
            UnregisterIndependentServices();
        }

        protected override void RegisterIndependentServices()
        {
            SimpleIoc.Default.Register<Core.IApplicationService, ApplicationService>(true);
            SimpleIoc.Default.Register<AppSettings>(true);
            // Both settings interfaces delegate to the single AppSettings registration, so
            // settings read through either interface come from one object.
            SimpleIoc.Default.Register<Core.IApplicationSettings>(Get<AppSettings>);
            SimpleIoc.Default.Register<IApplicationSettings>(Get<AppSettings>);
            SimpleIoc.Default.Register<ILocalisationService, LocalisationService>(true);
            SimpleIoc.Default.Register<IMessagingService, MessagingService>(true);
            SimpleIoc.Default.Register<FeatureLicenseService>(true);
            // This class's own services are registered first, then the base class's.
            base.RegisterIndependentServices();
        }

        /// <summary>
        /// Binds SimulationModel to SimulationMapModel. ScenarioEditorViewModel casts its model to
        /// SimulationMapModel and relies on this binding.
        /// </summary>
        protected override void RegisterSimulationModel() => SimpleIoc.Default.Register<SimulationModel, SimulationMapModel>(true);

        protected override void RegisterSimulationModelDependentServices()
        {
            SimpleIoc.Default.Register<IMetricsService, MetricsService>(true);
            base.RegisterSimulationModelDependentServices();
        }

        protected override void RegisterMapsLibrary()
        {
            // A new locator is made for each call. It registers into the shared SimpleIoc.Default,
            // so the separate instance created in UnregisterMapsLibrary can remove the same
            // entries.
            var mapController = new MapsViewModelLocator();
            mapController.Register();
        }

        protected override void UnregisterIndependentServices()
        {
            // Runs in reverse of RegisterIndependentServices: the base class's services first,
            // then this class's own.
            base.UnregisterIndependentServices();
            DisposeAndUnregister<FeatureLicenseService>();
            SimpleIoc.Default.Unregister<IApplicationSettings>();
            SimpleIoc.Default.Unregister<AppSettings>();
        }

        protected override void UnregisterMapsLibrary()
        {
            var mapController = new MapsViewModelLocator();
            mapController.Unregister();
        }

        #endregion
    }
}

/// <summary>
/// Replaces the maps library's map model with TileCacheMapModel, created as soon as it is
/// registered.
/// </summary>
class MapsViewModelLocator : Melmevo.MapsLibrary.Win.ViewModelLocator
{
    protected override void RegisterMapModel() => SimpleIoc.Default.Register<Melmevo.MapsLibrary.Model.IMapModel, TileCacheMapModel>(true);
}
