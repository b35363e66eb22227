/*
 * Extends the shared view model locator for the Windows build. It keeps the base registrations,
 * binds the application and map UI service interfaces to their WPF and GMap.NET implementations,
 * and registers the panel and map view models with the default SimpleIoc container. Unregister
 * releases these view models before handing over to the base teardown, which reverses the order
 * used by Register.
 */
namespace Melmevo.MapsLibrary.Win
{
    using GalaSoft.MvvmLight.Ioc;
    using Melmevo.MapsLibrary.Service;
    using Melmevo.MapsLibrary.Win.Service;
    using Melmevo.MapsLibrary.Win.ViewModels;

    /// <summary>
    /// Locates the view Models.
    /// </summary>
    public class ViewModelLocator : MapsLibrary.ViewModelLocator
    {
        /// <summary>
        /// Registers this instance.
        /// </summary>
        public override void Register()
        {
            base.Register();
            this.RegisterViewModels();
        }

        /// <summary>
        /// Unregisters this instance.
        /// </summary>
        public override void Unregister()
        {
            this.UnregisterViewModels();
            base.Unregister();
        }

        /// <summary>
        /// Registers any services.
        /// </summary>
        protected override void RegisterServices()
        {
            base.RegisterServices();
            // The base call above keeps the shared service bindings, and these two lines add the
            // Windows-specific implementations behind the service interfaces.
            SimpleIoc.Default.Register<IApplicationService, WpfApplicationService>(throwIfSet: true);
            SimpleIoc.Default.Register<IMapUIService, GMapNETMapUIService>(throwIfSet: true);
        }

        /// <summary>
        /// Registers the view Models.
        /// </summary>
        protected virtual void RegisterViewModels()
        {
            //---------------------------//
            // Panel View Models         //
            //---------------------------//
            SimpleIoc.Default.Register<RoutingModeSelectionViewModel>();
            // The view models are registered by concrete type with no interface, so callers
            // resolve them directly as RoutingModeSelectionViewModel, MapViewModel and so on.
            SimpleIoc.Default.Register<MapModeSelectionViewModel>();
            SimpleIoc.Default.Register<SearchBoxViewModel>();

            //---------------------------//
            // Map View Models           //
            //---------------------------//
            SimpleIoc.Default.Register<MapViewModel>();
            SimpleIoc.Default.Register<RealTimeMapViewModel>();

        }

        /// <summary>
        /// Unregisters the view Models.
        /// </summary>
        protected virtual void UnregisterViewModels()
        {
            //---------------------------//
            // Map View Models           //
            //---------------------------//
            DisposeAndUnregister<MapViewModel>();
            // Each of the five view models registered in RegisterViewModels has a matching
            // DisposeAndUnregister call here, so a view model added there needs one here as well.
            DisposeAndUnregister<RealTimeMapViewModel>();
            //---------------------------//
            // Panel View Models         //
            //---------------------------//
            DisposeAndUnregister<RoutingModeSelectionViewModel>();
            DisposeAndUnregister<MapModeSelectionViewModel>();
            DisposeAndUnregister<SearchBoxViewModel>();
        }
    }
}
