/*
 * Gives static access to the services held by the default `SimpleIoc` container. It also lays out
 * the registration and teardown steps that concrete locators combine in `Register` and
 * `Unregister`. Registration is split into independent services, the simulation model, services
 * that depend on the model, and the maps library. Teardown disposes each registered type's
 * instance, if one was created, before removing the type. Disposing the locator runs `Unregister`
 * once.
 */
using System;
using Melmevo.SatGen.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using Melmevo.SatGen.Core;

namespace Melmevo.SatGen.Core
{
    public abstract class ViewModelLocator : IDisposable
    {
        private bool disposed;

        internal static IApplicationSettings Settings => Get<IApplicationSettings>();

        public static ILocalisationService Localisation => Get<ILocalisationService>();

        public static IMessagingService Messenger => Get<IMessagingService>();

        public static IMetricsService Metrics => Get<IMetricsService>();

        public abstract void Register();

        public abstract void Unregister();

        protected virtual void RegisterIndependentServices()
        {
        }

        /// <summary>
        /// Passing `true` creates the simulation model at registration time, rather than on first
        /// `Get`.
        /// </summary>
        protected virtual void RegisterSimulationModel() => SimpleIoc.Default.Register<SimulationModel>(true);

        protected virtual void RegisterSimulationModelDependentServices()
        {
            // `ScenarioService` is created at registration. The others are created on first
            // request. `IOutputFactory` is mapped to the `OutputFactory` implementation.
            SimpleIoc.Default.Register<ScenarioService>(true);
            SimpleIoc.Default.Register<AlmanacService>();
            SimpleIoc.Default.Register<ImportService>();
            SimpleIoc.Default.Register<MapLocationService>();
            SimpleIoc.Default.Register<TrajectoryService>();
            SimpleIoc.Default.Register<OutputService>();
            SimpleIoc.Default.Register<SatellitesService>();
            SimpleIoc.Default.Register<IOutputFactory, OutputFactory>();
            SimpleIoc.Default.Register<TimelineService>();
        }

        protected abstract void RegisterMapsLibrary();

        protected virtual void UnregisterIndependentServices()
        {
            DisposeAndUnregister<IApplicationService>();
            DisposeAndUnregister<IApplicationSettings>();
            DisposeAndUnregister<ILocalisationService>();
            DisposeAndUnregister<IMessagingService>();
        }

        protected virtual void UnregisterSimulationModel() => DisposeAndUnregister<SimulationModel>();

        protected virtual void UnregisterSimulationModelDependentServices()
        {
            DisposeAndUnregister<IOutputFactory>();
            DisposeAndUnregister<SatellitesService>();
            DisposeAndUnregister<OutputService>();
            DisposeAndUnregister<TrajectoryService>();
            DisposeAndUnregister<MapLocationService>();
            DisposeAndUnregister<ImportService>();
            DisposeAndUnregister<AlmanacService>();
            DisposeAndUnregister<TimelineService>();
            DisposeAndUnregister<ScenarioService>();
            // `IMetricsService` is removed here, together with the model-dependent services.
            DisposeAndUnregister<IMetricsService>();
        }

        protected abstract void UnregisterMapsLibrary();

        public static T Get<T>() => SimpleIoc.Default.GetInstance<T>();

        public static T Get<T>(string key) => SimpleIoc.Default.GetInstance<T>(key);

        /// <summary>
        /// Each call resolves an instance that the container does not keep for later `Get` calls.
        /// </summary>
        public static T GetTemporaryInstance<T>(string key) => SimpleIoc.Default.GetInstanceWithoutCaching<T>(key);

        protected static void DisposeAndUnregister<T>() where T : class
        {
            // Checking `ContainsCreated` first avoids building an instance just to dispose it.
            // Instances that are not `IDisposable` are simply dropped.
            if (SimpleIoc.Default.ContainsCreated<T>())
            {
                (Get<T>() as IDisposable)?.Dispose();
            }

            SimpleIoc.Default.Unregister<T>();
        }

        protected virtual void Dispose(bool disposing)
        {
            // The `disposed` flag makes any later call do nothing. When `disposing` is false,
            // `Unregister` is skipped.
            if (!disposed)
            {
                if (disposing)
                {
                    Unregister();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because the cleanup has already run.
            GC.SuppressFinalize(this);
        }
    }
}
