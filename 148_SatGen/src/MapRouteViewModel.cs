/*
 * Exposes a map route's routing mode, target speed, apex limit, distance and travel time for
 * binding. It is backed by a MapRoute and, optionally, a library route model. Getters return
 * defaults when mapRoute is null. Setters leave mapRoute untouched and raise no change in that
 * case.
 */
using Melmevo.SatGen;
using Melmevo.SatGen.Core;

using System;

/// <summary>
/// View model to represent a route
/// </summary>
internal class MapRouteViewModel : BaseViewModel
{
    internal readonly MapRoute mapRoute;
    internal readonly Melmevo.MapsLibrary.Model.Route route;
    /// <summary>
    /// Optional override. When present, TravelTime shows it instead of the MapRoute's own value.
    /// </summary>
    private readonly TimeSpan? travelTime;

    public MapRouteViewModel(MapRoute mapRoute, Melmevo.MapsLibrary.Model.Route route, TimeSpan? travelTime = null)
    {
        this.mapRoute = mapRoute;
        this.route = route;
        this.travelTime = travelTime;

        // Only when both objects exist, the library route's mode overwrites the MapRoute's mode at
        // construction.
        if (this.mapRoute != null && this.route != null)
        {
            this.mapRoute.RoutingMode = this.route.RoutingMode;
        }
    }

    public int FromMarkerID => mapRoute?.FromMarkerID ?? 0;

    public int ToMarkerID => mapRoute?.ToMarkerID ?? 0;

    public bool IsValidRoute => mapRoute?.HasRoute ?? false;

    public Melmevo.MapsLibrary.Model.RoutingMode RoutingMode
    {
        get => mapRoute?.RoutingMode ?? Melmevo.MapsLibrary.Model.RoutingMode.StraightLine;
        set
        {
            if (mapRoute != null)
            {
                mapRoute.RoutingMode = value;

                OnPropertyChangedUI(nameof(RoutingMode));
            }
            // Runs even when mapRoute is null, in which case the route model is updated without
            // any change notification.
            if (route != null && route.RoutingMode != value)
            {
                route.RoutingMode = value;
            }
        }
    }

    /// <summary>
    /// Shows two decimals, for example 3.14159 gives "3.14". A null mapRoute interpolates as an
    /// empty string.
    /// </summary>
    public string Distance => $"{mapRoute?.Distance:0.00}";

    public double TargetSpeed
    {
        get => mapRoute?.TargetSpeed ?? 0;
        set
        {
            if (mapRoute != null)
            {
                
                mapRoute.TargetSpeed = value;

                OnPropertyChangedUI(nameof(TargetSpeed));
            }
        }
    }

    public double ApexDistanceLimit
    {
        get => mapRoute?.ApexDistanceLimit ?? 0.0;
        set
        {
            if (mapRoute != null)
                 {
                mapRoute.ApexDistanceLimit = value;

                OnPropertyChangedUI(nameof(ApexDistanceLimit));
            }
        }
    }

    public string TravelTime
    {
        get
        {
            TimeSpan? ttl = travelTime ?? mapRoute?.TravelTime;

            if (!ttl.HasValue)
            {
                return string.Empty;
            }

            // Uses TotalHours, so hours do not wrap at 24. For example, 1 day 2 h 5 min 7 s gives
            // 26.085 hours, truncated to 26, and is shown as "26:05:07".
            return $"{(int)ttl.Value.TotalHours:#0}:{ttl.Value.Minutes:00}:{ttl.Value.Seconds:00}";
        }
    }
}
