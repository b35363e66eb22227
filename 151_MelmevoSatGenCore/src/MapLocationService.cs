/*
 * Keeps a scenario's list of map locations in step with the markers and routes of the map being
 * edited, in both directions. Marker and route edits come in through AddLocation, RemoveLocation,
 * UpdateLocation and UpdateRoute and are written onto the scenario's locations. Changes made on a
 * location or its inbound route come back through PropertyChanged handlers, which move the map
 * marker, request an elevation lookup or raise MapLocationUpdated. Each location gets its handlers
 * when it is added, and they are detached when it is removed or when the service is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.Core;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary;
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Service;

namespace Melmevo.SatGen.Core
{
   public class MapLocationService : BaseSatGenService
   {
      /// <summary>
      /// The string argument is the name of the property that caused the event: TimeOfFlight,
      /// FromMarkerID or ToMarkerID.
      /// </summary>
      public event EventHandler<string>? MapLocationUpdated;

      private readonly IApplicationService applicationService;

      private readonly IMapService mapService;

      public MapLocationService(SimulationModel simulationModel, IApplicationService applicationService, IMapService mapService)
         : base(simulationModel)
      {
         this.applicationService = applicationService;
         this.mapService = mapService;
      }

      /// <summary>
      /// The routing mode falls back to the map model's current mode when none is given, and
      /// elevation use and altitude datum are taken from the scenario, so later changes to those
      /// settings do not reach locations that already exist.
      /// </summary>
      public void AddLocation(Marker marker, double targetSpeed, double apexDistanceLimit, RoutingMode? routingMode = null)
      {
          var route = new MapRoute(routingMode ?? EditedMapModel.RoutingMode, targetSpeed, apexDistanceLimit);
          var location = new MapLocation(marker.MarkerID, marker.Location, EditedScenario.UseElevation, EditedScenario.AltitudeDatum, route);
         
         // Adding the new MapLocation to the Scenario's Locations Collection
         this.EditedScenario.Locations.Insert(Math.Max(0, location.ID - 1), location);

         location.PropertyChanged += this.OnMapLocationUpdated;
         location.InboundRoute.PropertyChanged += this.OnMapRouteUpdated;
      }

      /// <summary>
      /// Looks up terrain altitude only for the selected marker, and only when that marker has no
      /// positive altitude and a scenario location shares its ID.
      /// </summary>
      public void GetElevation()
      {
          if (this.EditedMapModel == null)
              return;

          var selectedMarker = this.EditedMapModel.Markers.FirstOrDefault(x => x.IsSelected);
          if (selectedMarker == null || selectedMarker.Location.Altitude > 0)
              return;

          var location = this.EditedScenario.Locations.FirstOrDefault(x => x.ID == selectedMarker.MarkerID);
          if (location == null)
              return;


          // The provider is set from the location's own UseElevation flag before each lookup, so a
          // location with elevation turned off runs the lookup with no provider.
          this.EditedMapModel.ElevationProvider = location.UseElevation ? ElevationProvider.Google : ElevationProvider.None;
          // The lookup runs on a pool thread, so this method returns before the altitude arrives;
          // a null result ends the work without any change.
          Task.Run(async () =>
          {
              var altitude = await this.mapService.GetElevationAsync(location.Location, location.UserDatum).ConfigureAwait(false);
              if (altitude == null)
                  return;

              this.applicationService.Invoke(() =>
              {
                  // The new altitude goes back through MoveMarker rather than onto the location
                  // directly, so the change reaches the scenario through the marker's own Location
                  // update.
                  this.mapService.MoveMarker(selectedMarker.MarkerID, selectedMarker.Location.SetAltitude(altitude.Value));
              });
          });
      }

      public void RemoveLocation(Marker marker)
      {
         var item = this.EditedScenario.Locations.FirstOrDefault(x => x.ID == marker.MarkerID);

         if (item != null)
         {
            item.PropertyChanged -= this.OnMapLocationUpdated;
            item.InboundRoute.PropertyChanged -= this.OnMapRouteUpdated;

            this.EditedScenario.Locations.Remove(item);
         }
      }

      /// <summary>
      /// Returns true when the property name is one this method handles, even if nothing was
      /// changed, and false for any other name, so the caller can tell whether the scenario was
      /// touched.
      /// </summary>
      public bool UpdateLocation(Marker marker, System.ComponentModel.PropertyChangedEventArgs args)
      {
         // Checking the Updated routes changes and marker name and Updating scenario accordingly
         switch (args.PropertyName)
         {
            case "MarkerID":
            {
               // MapModel Markers collection Index and MapLocation collection Index are same. 
               var index = this.EditedMapModel.Markers.IndexOf(marker);
               this.EditedScenario.Locations[index].ID = marker.MarkerID;
               return true;
            }
            case "Location":
            {
               // MapModel Markers collection Index and MapLocation collection Index are same. 
               var index = this.EditedMapModel.Markers.IndexOf(marker);
               this.EditedScenario.Locations[index].Location = marker.Location;
               return true;
            }
            case "Routes":
            {
               var index = this.EditedMapModel.Markers.IndexOf(marker);
               // Only the first map route that ends at this marker is used, and its data is
               // written to this location's inbound route.
               var route = this.EditedMapModel.Routes.FirstOrDefault(x => x.ToMarker.MarkerID == marker.MarkerID);
               if (route != null)
               {
                  var mapRoute = this.EditedScenario.Locations[index].InboundRoute;
                  mapRoute.RoutingMode = route.RoutingMode;

                  // A route set to auto-generate keeps only the routing mode and has its stored
                  // path cleared, while a manual route copies endpoints, positions, distance and
                  // travel time from the map route.
                  if (!mapRoute.AutoGenerateRoute)
                  {
                      mapRoute.Update(route.FromMarker?.MarkerID,
                          route.ToMarker?.MarkerID,
                          route.RoutingMode,
                          route.Positions,
                          route.TotalDistance,
                          route.TravelTime);
                  }
                  else
                  {
                      mapRoute.Reset();
                  }

                  this.EditedMapModel.RoutingMode = route.RoutingMode;
               }

               return true;
            }
         }

         return false;
      }

      public void UpdateRoute()
      {
         // Reset Inbound Routes of all other locations except first one.
         this.EditedScenario.Locations.FirstOrDefault()?.InboundRoute.Reset();

         // A map route whose end marker has no matching location is skipped, and a location with
         // no map route ending at it keeps the inbound route it already had.
         foreach (var route in this.EditedMapModel.Routes)
         {
             var location = this.EditedScenario.Locations.FirstOrDefault(x => x.ID == route.ToMarker.MarkerID);
             if (location?.InboundRoute == null)
                 continue;

             location.InboundRoute.Update(route.FromMarker.MarkerID,
                 route.ToMarker.MarkerID,
                 route.RoutingMode,
                 route.Positions,
                 route.TotalDistance,
                 route.TravelTime);
         }
      }

      private void OnMapLocationUpdated(object? sender, System.ComponentModel.PropertyChangedEventArgs? e)
      {
         switch (e.PropertyName)
         {
            case "Location":
            {
               if (sender is MapLocation location)
               {
                  this.applicationService.Invoke(() =>
                  {
                     this.mapService.MoveMarker(location.ID, location.Location);
                  });
               }

                // The elevation check runs even when the sender is not a MapLocation.
                this.GetElevation();
               break;
            }
            // A change of sequence only triggers an elevation check; the marker is not moved.
            case "Sequence":
            {
                this.GetElevation();
                break;
            }
            case "TimeOfFlight":
               this.MapLocationUpdated?.Invoke(this, e.PropertyName);
               break;
         }
      }

      private void OnMapRouteUpdated(object? sender, System.ComponentModel.PropertyChangedEventArgs? e)
      {
         switch (e.PropertyName)
         {
            case "FromMarkerID":
            case "ToMarkerID":
            {
               this.MapLocationUpdated?.Invoke(this, e.PropertyName);
               break;
            }
            case "RoutingMode":
            {
               if (sender is MapRoute mapRoute)
               {
                  // Finding the corresponding Route in Map Model Routes collection
                  var item = this.EditedMapModel.Routes.FirstOrDefault(x => x.FromMarker?.MarkerID == mapRoute.FromMarkerID && x.ToMarker?.MarkerID == mapRoute.ToMarkerID);
                  if (item != null)
                  {
                     // Updating the Routing Mode
                     item.RoutingMode = mapRoute.RoutingMode;
                  }
               }

               break;
            }
         }
      }

      protected override void DisposeService()
      {
         // Only locations still in the scenario are detached here; those removed earlier were
         // already detached in RemoveLocation.
         foreach (var location in this.EditedScenario.Locations)
         {
            location.PropertyChanged -= this.OnMapLocationUpdated;
            location.InboundRoute.PropertyChanged -= this.OnMapRouteUpdated;
         }

         base.DisposeService();
      }
   }
}
