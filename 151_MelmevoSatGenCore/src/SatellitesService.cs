/*
 * Builds, for each constellation type, the satellites seen from the scenario's first location at a
 * given moment: each has its azimuth, its elevation, how much the elevation changes over one
 * timeline interval, and whether it clears the horizon. The public GetSatellites loops over the
 * constellation types and fills one collection per type. It does this from the iterator overload,
 * which computes satellite positions twice through the positional overload, at the requested time
 * and one interval later, and pairs the two results by index. All scenario data comes from
 * EditedScenario in the base service.
 */
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SatGen.Core
{
    public class SatellitesService : BaseSatGenService
    {
        private readonly TrajectoryService trajectoryService;

        public SatellitesService(SimulationModel simulationModel, TrajectoryService trajectoryService) : base(simulationModel)
        {
            this.trajectoryService = trajectoryService;
        }

        public static ConstellationType[] GetConstellationTypes()
        {
            return Constellation.ConstellationTypes.ToArray();
        }

        public Dictionary<ConstellationType, ObservableRangeCollection<SatelliteObservation>> GetSatellites(DateTime dateTime)
        {
            var dictionary = new Dictionary<ConstellationType, ObservableRangeCollection<SatelliteObservation>>();
            var constellations = GetConstellationTypes();

            for (var i = 0; i < constellations.Length; i++)
            {
                var constellationType = constellations[i];
                // The iterator is lazy and only runs inside AddRange. A scenario with no
                // trajectory or no location yields nothing, which leaves an empty collection for
                // that type.
                var satellites = GetSatellites(EditedScenario, constellationType, dateTime);
                // If a constellation type appears twice in the list, its collection is cleared and
                // refilled, so the last pass wins.
                if (!dictionary.TryGetValue(constellationType, out var observableCollection))
                {
                    dictionary[constellationType] = new ObservableRangeCollection<SatelliteObservation>();
                }
                else
                {
                    observableCollection.Clear();
                }

                dictionary[constellationType].AddRange(satellites);
            }

            return dictionary;
        }

        /// <summary>
        /// Uses the scenario altitude, as the satellite positions do; it is passed by ref, so the
        /// constellation may adjust it.
        /// </summary>
        private double GetTrueHorizon(Scenario scenario, ConstellationType constellationType)
        {
            var constellation = scenario.Constellations[constellationType];
            double altitude = scenario.Altitude;
            return constellation.GetTrueHorizon(ref altitude);
        }

        private IReadOnlyList<SatellitePosition> GetSatellites(in DateTime utcTime, Geodetic location, ConstellationType constellationType)
        {
            var constellation = EditedScenario.Constellations[constellationType];
            var altitudeDatum = Geoid.FromGravitationalModel(EditedScenario.AltitudeDatum);
            // UTC is turned into GNSS time using the current leap-second count before the
            // position/velocity/time state is built.
            var gnssTime = GnssTime.FromUtc(utcTime, LeapSecondsHelper.GetLeapSeconds());
            // The location goes to ECEF in the constellation's own datum, with heights read
            // against the geoid chosen by the scenario's altitude datum.
            var ecef = location.ToEcef(constellation.ConstellationDatum, altitudeDatum);
            var pvt = new Pvt(ref gnssTime, ref ecef);
            double? offset = 0;
            return constellation.ComputeSatellitesPosition(ref pvt, ref location, ref offset);
        }

        private IEnumerable<SatelliteObservation> GetSatellites(Scenario scenario, ConstellationType constellationType, DateTime dateTime)
        {
            if (!scenario.IsTrajectoryDefined)
            {
                yield break;
            }

            if (scenario.Locations.FirstOrDefault()?.Location is not { } initialLocation)
            {
                yield break;
            }

            // The stored location's altitude is replaced with the scenario altitude, the same
            // value GetTrueHorizon uses.
            initialLocation = initialLocation.SetAltitude(scenario.Altitude);

            var utcTime = dateTime;
            // With Interval at 0.1, the second sample is taken 100 ms after dateTime.
            var nextUtcTime = utcTime + TimeSpan.FromSeconds(TimelineService.Interval);

            // When TrueHorizon is off, the elevation mask is converted with ToRadians before being
            // compared with Range.Elevation.
            var trueHorizon = scenario.TrueHorizon ? GetTrueHorizon(scenario, constellationType) : scenario.ElevationMask.ToRadians();

            var satellites = GetSatellites(in utcTime, initialLocation, constellationType);
            var satellitesAtNextInterval = GetSatellites(in nextUtcTime, initialLocation, constellationType);

            // satellitesAtNextInterval[i] is treated as the same satellite as satellites[i], so
            // both calls must return the same satellites in the same order.
            for (var i = 0; i < satellites.Count; i++)
            {
                var elevation = satellites[i].Range.Elevation;
                // A positive difference means a rising satellite. For example, 0.50 now and 0.52
                // one interval later gives +0.02.
                var elevationDifference = satellitesAtNextInterval[i].Range.Elevation - elevation;
                // An elevation exactly equal to the horizon counts as above it.
                var aboveHorizon = elevation >= trueHorizon;
                var prn = satellites[i].Satellite.Id;
                // Every observation starts unchecked.
                var isChecked = false;
                yield return new SatelliteObservation(new SatelliteData(prn), satellites[i].Range.Azimuth, elevation, elevationDifference, aboveHorizon, isChecked);
            }
        }
    }
}
