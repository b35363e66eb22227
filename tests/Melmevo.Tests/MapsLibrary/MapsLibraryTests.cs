using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary;
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Service;
using Xunit;

namespace Melmevo.Tests.MapsLibrary
{
    public class MapsLibraryTests
    {
        private class InlineApplicationService : IApplicationService
        {
            public string GetRegion() => "GB";

            public void Invoke(Action callback) => callback();

            public Task InvokeAsync(Action callback)
            {
                callback();
                return Task.CompletedTask;
            }

            public T TryFindResource<T>(object resourceKey) where T : class => null;
        }

        /// <summary>
        /// A map model with the stock settings of a new map (the default constructor looks for the program's
        /// folder, which a test run has not got).
        /// </summary>
        private static MapModel NewMapModel()
        {
            return new MapModel(Fake<IMapModel>.Create(new Dictionary<string, object>
            {
                { nameof(IMapModel.DefaultWPName), "Waypoint" },
                { nameof(IMapModel.Markers), new ObservableRangeCollection<Marker>() },
                { nameof(IMapModel.Routes), new ObservableRangeCollection<Route>() },
                { nameof(IMapModel.MaxZoom), 21 },
                { nameof(IMapModel.MinZoom), 2 },
                { nameof(IMapModel.Zoom), 5 },
            }));
        }

        /// <summary>Imports the waypoints through the map service and waits for its routes.</summary>
        private static RouteUpdatedEventArgs Import(MapModel model, List<MarkerInfo> waypoints)
        {
            INetworkService network = Fake<INetworkService>.Create();
            var service = new MapService(model, new RouteService(null, network), Fake<IMapUIService>.Create(), new ElevationService(network),
                new SearchService(network), network, new InlineApplicationService());
            var updated = new ManualResetEventSlim();
            RouteUpdatedEventArgs update = null;
            service.RouteUpdated += (s, e) => { update = e; updated.Set(); };

            service.AddMarkers(waypoints);

            Assert.True(updated.Wait(TimeSpan.FromSeconds(10)));
            return update;
        }

        [Fact]
        public async Task Search_TypedCoordinates_GiveExactLocationWithoutProvider()
        {
            var service = new SearchService(Fake<INetworkService>.Create());

            var results = (await service.GetSearchResults(SearchProvider.Google, "51.5, -0.12", default)).ToList();

            SearchResult result = Assert.Single(results);
            Assert.Equal(SearchService.ExactLocationPlaceID, result.Id);
            Assert.Equal("Coordinates: 51.50000, -0.12000", result.Name);
            Assert.Equal(51.5, result.Location.Value.Latitude.ToDegrees(), 9);
        }

        [Fact]
        public void ExportKml_WritesLongitudeLatitudeTuples()
        {
            var route = new[] { Geodetic.FromDegrees(47.25, 8.5, 410), Geodetic.FromDegrees(47.5, 8.75, 420) };

            string kml = new ExportService().ToKML(route, omitElevation: true);

            Assert.Contains("<coordinates>8.5,47.25,0 8.75,47.5,0 </coordinates>", kml);
        }

        [Fact]
        public void ImportedWaypoints_AreNumberedNamedAndJoinedByStraightLines()
        {
            var model = NewMapModel();

            RouteUpdatedEventArgs update = Import(model, new List<MarkerInfo>
            {
                new MarkerInfo(Geodetic.FromDegrees(0, 0), RoutingMode.StraightLine),
                new MarkerInfo(Geodetic.FromDegrees(0, 1), RoutingMode.StraightLine),
                new MarkerInfo(Geodetic.FromDegrees(1, 1), RoutingMode.StraightLine),
            });

            Assert.Equal(new[] { 1, 2, 3 }, model.Markers.Select(m => m.MarkerID));
            Assert.Equal("Waypoint 3", model.Markers[2].Name);
            Assert.Equal(2, update.NewRoutes.Count());
            Assert.Equal(2, model.Routes.Count);
            Assert.Same(model.Markers[2], model.Routes[1].ToMarker);
            Assert.Equal(2, model.Routes[0].Positions.Count);
            // One degree along the equator on the mean earth sphere.
            Assert.Equal(111.195, model.Routes[0].TotalDistance, 2);
        }

        [Fact]
        public void ImportedCustomRoute_MeasuresItsOwnPoints()
        {
            var model = NewMapModel();
            var path = new[] { Geodetic.FromDegrees(0, 0), Geodetic.FromDegrees(1, 1), Geodetic.FromDegrees(0, 2) };

            Import(model, new List<MarkerInfo>
            {
                new MarkerInfo(Geodetic.FromDegrees(0, 0), RoutingMode.StraightLine),
                new MarkerInfo(Geodetic.FromDegrees(0, 2), path),
            });

            Route route = Assert.Single(model.Routes);
            Assert.Equal(RoutingMode.Custom, route.RoutingMode);
            Assert.Equal(3, route.Positions.Count);
            Assert.Equal(2 * 157.249, route.TotalDistance, 1);
        }

        [Fact]
        public void MarkerIds_ContinueAfterTheHighestExceptInMarkerMode()
        {
            var markers = new[] { new Marker(2), new Marker(5) };

            Assert.Equal(6, MarkersHelper.GenerateMarkerID(TrajectoryMode.Routing, markers));
            Assert.Equal(1, MarkersHelper.GenerateMarkerID(TrajectoryMode.Routing, new Marker[0]));
            Assert.Equal(0, MarkersHelper.GenerateMarkerID(TrajectoryMode.Marker, markers));
        }
    }
}
