using Microsoft.Extensions.DependencyInjection;
using Melmevo.MapsLibrary.Service;
using Melmevo.MapsLibrary.Win.Service;
using Melmevo.MapsLibrary.Win.ViewModels;

namespace Melmevo.MapsLibrary.Win
{
    /// <summary>
    /// Dependency injection extensions. Wraps the cross-platform UI agnostic system. Guides the system to create a desktop specific implementation.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the shared library services first, then adds the WPF implementations;
        /// registering afterwards lets these win when a single instance is resolved.
        /// </summary>
        public static IServiceCollection AddMapsLibraryWinServices(this IServiceCollection services)
        {
            // Add the library's services
            MapsLibrary.ServiceCollectionExtensions.AddMapsLibraryServices(services);

            // Replace the agnostic services with the WPF specific service
            services.AddSingleton<IApplicationService, WpfApplicationService>();
            services.AddSingleton<IMapUIService, GMapNETMapUIService>();
            
            return services;
        }

        /// <summary>
        /// Transient, so each view gets its own view model instance.
        /// </summary>
        public static IServiceCollection AddMapsLibraryWinViewModels(this IServiceCollection services)
        {
            services.AddTransient<RoutingModeSelectionViewModel>();
            services.AddTransient<MapModeSelectionViewModel>();
            services.AddTransient<SearchBoxViewModel>();
            services.AddTransient<MapViewModel>();
            services.AddTransient<RealTimeMapViewModel>();
            return services;
        }
    }
}
