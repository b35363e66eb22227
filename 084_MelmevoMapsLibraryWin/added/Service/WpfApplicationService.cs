namespace Melmevo.MapsLibrary.Win.Service
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows;
    using Melmevo.MapsLibrary.Service;

    /// <summary>
    /// The WPF application's side of the map library: its UI thread, its resources and the
    /// user's region.
    /// </summary>
    public class WpfApplicationService : IApplicationService
    {
        /// <inheritdoc/>
        public string GetRegion()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        /// <inheritdoc/>
        public void Invoke(Action callback)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                callback();
            }
            else
            {
                dispatcher.Invoke(callback);
            }
        }

        /// <inheritdoc/>
        public Task InvokeAsync(Action callback)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return Task.Run(callback);
            }

            return dispatcher.InvokeAsync(callback).Task;
        }

        /// <inheritdoc/>
        public T TryFindResource<T>(object resourceKey) where T : class
        {
            return Application.Current?.TryFindResource(resourceKey) as T;
        }
    }
}
