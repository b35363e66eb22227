using System;
using System.Collections.Generic;
using System.Linq;

using Melmevo.MapsLibrary;
using Melmevo.SatGen.Core;
using Melmevo.Geodetics;
using Melmevo.SatGen.Properties;
using Melmevo.MapsLibrary.Model;

namespace Melmevo.SatGen
{
    /// <summary>
    /// A wrapper around the data for MapLocation and Marker. Can act either as a static location or a route depending on values passed into it.
    /// </summary>
    public class MapLocationViewModel : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// This is a placeholder Id representing a delay before the simulation has started.
        /// </summary>
        public const int StartDelayID = -1;
        /// <summary>
        /// This is a placeholder Id representing a delay after the simulation has finished.
        /// </summary>
        public const int EndDelayID = -2;

        #endregion

        #region Members

        /// <summary>
        /// The marker on the map that relates to the location.
        /// </summary>
        internal readonly Marker marker;
        /// <summary>
        /// The location information, containing the Waypoint or Geodetic coordinates.
        /// </summary>
        internal readonly MapLocation mapLocation;
        /// <summary>
        /// The current simulation file
        /// </summary>
        private readonly Scenario scenario;
        /// <summary>
        /// True if a dongle is connected, false if not
        /// </summary>
        private readonly bool isConnected;
        /// <summary>
        /// This is a list of all the heights available.
        /// </summary>
        private readonly IEnumerable<GravitationalModel> availableHeightGeoids;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new MapLocationViewModel.
        /// </summary>
        /// <param name="mapsLocation">The location information to base this view model on.</param>
        /// <param name="marker">The corresponding marker that relates to the location.</param>
        /// <param name="model">The simulation model that contains the location information.</param>
        internal MapLocationViewModel(MapLocation mapsLocation, Marker marker, SimulationModel model)
        {
            // May be null for a removed location kept on the undo/redo stack; every member checks
            // for null and falls back to 0, false, empty text or the scenario datum.
            mapLocation = mapsLocation;
            this.marker = marker;
            scenario = model.EditedScenario;
            // Read once; IsDongleConnected does not follow later plug or unplug.
            isConnected = DongleChecks.IsDongleConnected();
            availableHeightGeoids = EarthHelper.GetAvailableHeightGeoids(model.EditedScenario);

            if (mapLocation != null)
            {
                mapLocation.PropertyChanged += MapLocation_PropertyChanged;
            }
            if (marker != null)
            {
                marker.PropertyChanged += Marker_PropertyChanged;
            }
            // Route changes refresh DisplayText. DisposeVM unsubscribes through InboundRoute as it
            // is at dispose time.
            if (InboundRoute != null)
            {
                InboundRoute.PropertyChanged += InboundRoute_PropertyChanged;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether a dongle is connected.
        /// </summary>
        public bool IsDongleConnected => isConnected;

        /// <summary>
        /// Gets or sets the length of the simulation.
        /// </summary>
        public TimeSpan SimulationLength
        {
            get => scenario.SimulationLength;
            set
            {
                // Skips the write and the change notice when the length is unchanged.
                if (value == scenario.SimulationLength)
                {
                    return;
                }

                scenario.SimulationLength = value;

                OnPropertyChangedUI(nameof(SimulationLength));
            }
        }

        /// <summary>
        /// Gets whether this is a valid MapLocation (one that is not removed, but still persists on the undo/redo stack).
        /// </summary>
        public bool IsValid
        {
            get { return mapLocation != null; }
        }

        /// <summary>
        /// Gets whether the marker is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return marker?.IsSelected ?? false; }
        }

        /// <summary>
        /// Gets the Id of the marker.
        /// </summary>
        public int MarkerID => mapLocation?.ID ?? 0;

        /// <summary>
        /// Gets the name of the marker.
        /// </summary>
        public string Name {
            get { return marker?.Name ?? string.Empty; } 
        }

        /// <summary>
        /// Gets the location of where this map location is at. Returns null if a route.
        /// </summary>
        public Geodetic? Location
        {
            get { return mapLocation?.Location; }
        }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        public double Latitude
        {
            // Location is held in radians and shown in degrees, e.g. π/2 rad is 90°. Shows 0 when
            // there is no location.
            get { return Location?.Latitude.RadiansToDegrees() ?? 0; }
            set
            {
                if (mapLocation == null)
                {
                    return;
                }

                // Geodetic is rebuilt with longitude and altitude kept, so only latitude changes.
                mapLocation.Location = new Geodetic(value.DegreesToRadians(), mapLocation.Location.Longitude, mapLocation.Location.Altitude);

                OnPropertyChangedUI(nameof(Latitude));
                OnPropertyChangedUI(nameof(Location));
            }
        }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public double Longitude
        {
            get { return Location?.Longitude.RadiansToDegrees() ?? 0; }
            set
            {
                if (mapLocation == null)
                {
                    return;
                }

                // Rebuilt with latitude and altitude kept.
                mapLocation.Location = new Geodetic(mapLocation.Location.Latitude, value.DegreesToRadians(), mapLocation.Location.Altitude);

                OnPropertyChangedUI(nameof(Longitude));
                OnPropertyChangedUI(nameof(Location));
            }
        }

        /// <summary>
        /// Gets or sets the altitude.
        /// </summary>
        public double Altitude
        {
            get
            {
                if (mapLocation == null)
                {
                    return 0;
                }

                // Looked-up altitude is used only when UseElevation is on and that altitude is
                // above 0. Otherwise the user altitude is shown, e.g. UseElevation on with
                // altitude 0 shows UserAltitude.
                return (mapLocation.UseElevation && mapLocation.Location.Altitude > 0) ? mapLocation.Location.Altitude : mapLocation.UserAltitude;
            }
            set
            {
                // Location and marker are both written so they keep the same user altitude. The
                // change notice is raised only when a location exists.
                if (mapLocation != null)
                {
                    mapLocation.UserAltitude = value;

                    OnPropertyChangedUI(nameof(Altitude));
                }
                if (marker != null)
                {
                    marker.UserAltitude = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the delay at a waypoint.
        /// </summary>
        public double Delay
        {
            get
            {
                return mapLocation?.Delay ?? 0;
            }
            set
            {
                if (mapLocation == null)
                {
                    return;
                }

                mapLocation.Delay = value;

                OnPropertyChangedUI(nameof(Delay));
            }
        }

        /// <summary>
        /// Gets the height geoid list of models.
        /// </summary>
        public IEnumerable<GravitationalModel> AvailableHeightGeoids
        {
            get { return availableHeightGeoids; }
        }

        /// <summary>
        /// Gets or sets the height geoid.
        /// </summary>
        public GravitationalModel HeightGeoid
        {
            get
            {
                if (mapLocation == null)
                {
                    return scenario.AltitudeDatum;
                }

                // The per-location datum applies only with elevation on; otherwise the scenario's
                // altitude datum is shown.
                if (mapLocation.UseElevation == false)
                {
                    return scenario.AltitudeDatum;
                }

                return mapLocation.UserDatum;
            }
            set
            {
                if (mapLocation != null)
                {
                    // Written to both location and marker, like Altitude.
                    mapLocation.UserDatum = value;

                    OnPropertyChangedUI(nameof(HeightGeoid));
                }

                if (marker != null)
                {
                    marker.UserDatum = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to use the elevation data at this point. Overrides the <see cref="Altitude"/> setting.
        /// </summary>
        public bool UseElevation
        {
            get { return mapLocation?.UseElevation ?? false; }
            set
            {
                if (mapLocation == null)
                {
                    return;
                }

                mapLocation.UseElevation = value;

                RaisePropertyChangedOnUI(nameof(UseElevation));
                // Altitude depends on UseElevation, so it is refreshed too.
                OnPropertyChangedUI(nameof(Altitude));
                OnPropertyChangedUI("GetTrajectoryText");
            }
        }

        /// <summary>
        /// Gets whether the Map Location is a route or just static markers.
        /// </summary>
        public bool IsRouteTrajectory => scenario.Locations.Count > 1;

        /// <summary>
        /// Gets the route that has a set targetID (i.e. it goes to this map location). May return null if no routes found.
        /// </summary>
        public MapRoute InboundRoute => mapLocation?.InboundRoute;

        /// <summary>
        /// Gets the first route which starts from this map location.
        /// </summary>
        public MapRoute OutboundRoute => scenario.Locations.Select(x => x.InboundRoute).FirstOrDefault(x => x?.HasRoute == true && x?.FromMarkerID == MarkerID);

        /// <summary>
        /// Gets the track info text.
        /// </summary>
        public string DisplayText
        {
            get
            {
                // More than one location means route mode; otherwise static marker text is shown.
                if (scenario.Locations.Count > 1)
                {
                    // A location with ID 1 or less whose inbound route has no path is shown as the
                    // route start. With no inbound route at all, HasRoute == false is not true, so
                    // the text falls through to the switch.
                    if (mapLocation != null && mapLocation.ID <= 1)
                    {
                        if (InboundRoute?.HasRoute == false)
                        {
                            return string.Format(Resources.Waypoint_RouteStartingMarker_Format, Latitude, Longitude);
                        }
                    }

                    // A null route matches no case and gets the plain text. Custom is the only
                    // mode shown without target speed.
                    switch (InboundRoute?.RoutingMode)
                    {
                        case RoutingMode.StraightLine:
                            return string.Format(Resources.Waypoint_RouteStraightLineToMarker_Format, MarkerID, InboundRoute.TargetSpeed);
                        case RoutingMode.Road:
                            return string.Format(Resources.Waypoint_RouteRoadToMarker_Format, MarkerID, InboundRoute.TargetSpeed);
                        case RoutingMode.Rail:
                            return string.Format(Resources.Waypoint_RouteRailToMarker_Format, MarkerID, InboundRoute.TargetSpeed);
                        case RoutingMode.Walking:
                            return string.Format(Resources.Waypoint_RouteWalkingToMarker_Format, MarkerID, InboundRoute.TargetSpeed);
                        case RoutingMode.Custom:
                            return string.Format(Resources.Waypoint_RouteCustomToMarker_Format, MarkerID);
                    }

                    return string.Format(Resources.Waypoint_RouteToMarker_Format, MarkerID);
                }

                if (mapLocation == null)
                {
                    return Resources.Waypoint_StaticMarkerNotSet;
                }

                return string.Format(Resources.Waypoint_StaticMarkerSet_Format, Latitude, Longitude);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Event handler for the MapLocation property changed events.
        /// </summary>
        private void MapLocation_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Refreshes IsSelected when the location itself raises a change named IsSelected.
            if (e.PropertyName == nameof(marker.IsSelected))
            {
                OnPropertyChangedUI(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Event handler for the Marker property changed events.
        /// </summary>
        private void Marker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(marker.IsSelected):
                    {
                        OnPropertyChangedUI(nameof(IsSelected));
                        break;
                    }
                case nameof(marker.Location):
                    {
                        OnPropertyChangedUI(nameof(Latitude));
                        OnPropertyChangedUI(nameof(Longitude));
                        OnPropertyChangedUI(nameof(Location));
                        break;
                    }
                case nameof(marker.UserAltitude):
                    {
                        // The pattern variable hides the marker field and reads from the sender. A
                        // null user altitude is stored as 0.
                        if (mapLocation != null && sender is Marker marker)
                        {
                            mapLocation.UserAltitude = marker.UserAltitude ?? 0;
                        }
                        break;
                    }
                case nameof(marker.UserDatum):
                    {
                        if (mapLocation != null && sender is Marker marker)
                        {
                            // A null datum is stored as the default GravitationalModel value.
                            mapLocation.UserDatum = marker.UserDatum ?? default;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Event handler for the Route property changed events.
        /// </summary>
        private void InboundRoute_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only these three properties refresh DisplayText.
                case nameof(MapRoute.RoutingMode):
                case nameof(MapRoute.FromMarkerID):
                case nameof(MapRoute.ToMarkerID):
                    {
                        OnPropertyChangedUI(nameof(DisplayText));
                        break;
                    }
            }
        }

        /// <inheritdoc cref="BaseViewModel.DisposeVM"/>
        protected override void DisposeVM()
        {
            // Undoes each subscription made in the constructor, so the longer-lived model objects
            // stop calling into this view model.
            if (InboundRoute != null)
            {
                InboundRoute.PropertyChanged -= InboundRoute_PropertyChanged;
            }
            if (marker != null)
            {
                marker.PropertyChanged -= Marker_PropertyChanged;
            }
            if (mapLocation != null)
            {
                mapLocation.PropertyChanged -= MapLocation_PropertyChanged;
            }

            // Base cleanup runs after the handlers are detached.
            base.DisposeVM();
        }
        #endregion

    }
}
