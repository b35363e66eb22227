using Microsoft.Extensions.DependencyInjection;
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Service;

namespace Melmevo.MapsLibrary
{
    /// <summary>
    /// Dependency injection registration of the map library's model and UI-agnostic services, the
    /// same set that <see cref="ViewModelLocator"/> registers with the service locator.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the map model and the services. Those that share state through events are
        /// single instances, like the locator's eagerly created ones.
        /// </summary>
        public static IServiceCollection AddMapsLibraryServices(this IServiceCollection services)
        {
            services.AddSingleton<IMapModel, MapModel>();
            services.AddSingleton<INetworkService, NetworkService>();
            services.AddSingleton<IExportService, ExportService>();
            services.AddSingleton<ISearchService, SearchService>();
            services.AddSingleton<IElevationService, ElevationService>();
            services.AddSingleton<IRouteService, RouteService>();
            services.AddSingleton<IMapService, MapService>();
            return services;
        }
    }
}
