using System;
using GalaSoft.MvvmLight.Ioc;
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Service;

namespace Melmevo.MapsLibrary
{
    /// <summary>
    /// Locator for all view models
    /// </summary>
    public class ViewModelLocator : IDisposable
    {
        #region Properties

        /// <summary>
        /// Accessor of the Map Service
        /// </summary>
        public static IMapService MapService => Get<IMapService>();

        /// <summary>
        /// A flag indicating whether or not the object has been disposed
        /// </summary>
        private bool disposedValue;

        #endregion

        #region Methods

        /// <summary>
        /// Registers all services and models required
        /// </summary>
        public virtual void Register()
        {
            // The model is registered before the services because services passed true are built
            // during their own registration, and anything they resolve at that point must already
            // be registered.
            RegisterMapModel();
            RegisterServices();
        }

        /// <summary>
        /// Unregisters all models and services if possible
        /// </summary>
        public virtual void Unregister()
        {
            UnregisterServices();
            UnregisterMapModel();
        }

        /// <summary>
        /// Registers the map model
        /// </summary>
        protected virtual void RegisterMapModel()
        {
            SimpleIoc.Default.Register<IMapModel, MapModel>(true);
        }

        /// <summary>
        /// Registers all services
        /// </summary>
        protected virtual void RegisterServices()
        {
            // Some use an observable pattern - these should be registered as a 'singleton' so that both sides of the pattern are the same
            SimpleIoc.Default.Register<INetworkService, NetworkService>(true);
            SimpleIoc.Default.Register<IExportService, ExportService>(true);
            SimpleIoc.Default.Register<ISearchService, SearchService>(true);
            SimpleIoc.Default.Register<IElevationService, ElevationService>(true);

            // Without true these are built on their first Get, not here.
            SimpleIoc.Default.Register<IRouteService, RouteService>();
            SimpleIoc.Default.Register<IMapService, Service.MapService>();
        }

        /// <summary>
        /// Unregisteres the MapModel
        /// </summary>
        protected virtual void UnregisterMapModel()
        {
            DisposeAndUnregister<IMapModel>();
        }

        /// <summary>
        /// Unregisters all services
        /// </summary>
        protected virtual void UnregisterServices()
        {
            // Services are torn down before the map model, reversing the order used in Register.
            DisposeAndUnregister<IMapService>();
            DisposeAndUnregister<ISearchService>();
            DisposeAndUnregister<IRouteService>();
            DisposeAndUnregister<IMapUIService>();
            DisposeAndUnregister<IElevationService>();
            DisposeAndUnregister<IExportService>();
            DisposeAndUnregister<INetworkService>();
            DisposeAndUnregister<IApplicationService>();
        }

        /// <summary>
        /// Gets an instance of the provided type
        /// </summary>
        /// <typeparam name="T">The type to get an instance of</typeparam>
        /// <returns>TThe instance of the object</returns>
        public static T Get<T>()
        {
            // This resolves from the shared default container on every call. It throws if T is not
            // registered, for example after Unregister.
            return SimpleIoc.Default.GetInstance<T>();
        }

        /// <summary>
        /// Disposes and unregisters a view model if possible
        /// </summary>
        /// <typeparam name="T">The type to dispose and unregister</typeparam>
        protected static void DisposeAndUnregister<T>() where T : class
        {
            // Checking ContainsCreated first keeps Get from building a lazily registered instance
            // only to dispose it straight away.
            if (SimpleIoc.Default.ContainsCreated<T>())
            {
                (Get<T>() as IDisposable)?.Dispose();
            }

            // This runs even when no instance was created, so registrations that were never
            // requested are removed as well.
            SimpleIoc.Default.Unregister<T>();
        }

        #region Implementing IDisposable

        /// <summary>
        /// Disposes the current instance as needed
        /// </summary>
        /// <param name="disposing">A flag indicating whether to dispose certain unmanaged objects</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops, so Unregister runs at most once
            // per locator.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // This tears down SimpleIoc.Default, which is shared, so every other user of
                    // these services loses them too.
                    Unregister();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Disposes the current instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Implementing IDisposable

        #endregion
    }
}
