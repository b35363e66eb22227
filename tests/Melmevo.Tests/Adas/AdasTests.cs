using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Adas;
using Xunit;
using Geodetic = Melmevo.Geodetics.Geodetic;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
using StaticPoint = Melmevo.Libraries.Adas.StaticPoint;

namespace Melmevo.Tests.Adas
{
    public class AdasTests
    {
        private static readonly Geodetic Reference = Geodetic.FromDegrees(52.0, -1.0, 100.0);

        // A straight lane line running 100 m due north from the reference.
        private static ReadOnlyCollection<LocalTangentPlane> NorthLane()
            => new ReadOnlyCollection<LocalTangentPlane>(Enumerable.Range(0, 11).Select(i => new LocalTangentPlane(i * 10.0, 0, 0)).ToList());

        [Fact]
        public void LaneDepartureMeasuresTheVehicleToTheLaneLine()
        {
            var departure = new LaneDeparture(Reference, NorthLane(), LaneType.Lane);

            // Vehicle 2.5 m east of the line, heading north; its measuring point 0.5 m to its left.
            var result = departure.GetData(new LocalTangentPlane(50, 2.5, 0), new List<Point> { new Point(0, -0.5) }, 50, 0, LaneSeperationCalculationMode.ShortestDistance);

            Assert.Equal(2.0, Math.Abs(result.Distance), 3);
            Assert.Equal(0.0, result.LateralSpeed, 3);
        }

        [Fact]
        public void LaneDepartureOfTheVehiclesSilhouette_IsMeasuredPerpendicularToTheLane()
        {
            // The lane departure plug-in's silhouette mode: a vehicle heading north along the line,
            // 2.5 m east of it, its outline 0.9 m to the left of the antenna; the nearest corner is
            // 1.6 m from the line (along its heading the line is never reached).
            var departure = new LaneDeparture(Reference, NorthLane(), LaneType.Lane);
            var outline = new List<Point> { new Point(2, -0.9), new Point(2, 0.8), new Point(-1, 0.8), new Point(-1, -0.9) };

            var result = departure.GetData(new LocalTangentPlane(50, 2.5, 0), outline, 50, 0, LaneSeperationCalculationMode.Silhouette);

            Assert.Equal(1.6, Math.Abs(result.Distance), 3);
        }

        [Fact]
        public void StaticTargetRangeFollowsTheApproachingVehicle()
        {
            var result = ApproachThePost(new VehicleSeparation(null, null, false, false, null, 1, 0));

            Assert.Equal(30.0, result.Range.Range, 1);
        }

        [Fact]
        public void LaneDepartureOfBothMeasuringPoints_ApproachingTheLine_GivesAPositiveCrossingTimeOnEachSide()
        {
            // The lane departure plug-in's left and right measuring points: the vehicle 5 m east of
            // the line, 0.9 m either side of the antenna, drifting towards the line at 350 degrees.
            var departure = new LaneDeparture(Reference, NorthLane(), LaneType.Lane);
            ILaneDepartureResult left = null, right = null;
            for (int i = 0; i < 3; i++)
            {
                var position = new LocalTangentPlane(20 + (i * 0.985), 5 - (i * 0.174), 0);
                left = departure.GetData(position, new Point(0, -0.9), new Point(0, 0.9), 36, i, 350, 0, LaneSeperationCalculationMode.ShortestDistance, out right);
            }

            Assert.True(left.TimeToCross > 0, left.TimeToCross.ToString());
            Assert.True(right.TimeToCross > 0, right.TimeToCross.ToString());
        }

        [Fact]
        public void StaticTargetAheadAcrossTheReferenceLane_GivesItsRangeAsTheLateralDifference()
        {
            // The subject's file comments give an east-west reference lane (bearing 90); the post
            // straight ahead to the north is then wholly across the lane from the subject.
            var comments = new Melmevo.FileRoutines.MelmevoDataFile.File.Section("comments", new List<string>
            {
                "ADAS mode : subject",
                "Reference lane point 1 : {0.9075712 -0.0174533 100}",
                "Reference lane point 2 : {0.9075712 -0.0174433 100}",
                "Reference lane bearing : 90",
            });
            var result = ApproachThePost(new VehicleSeparation(comments, null, false, false, null, 1, 0));

            Assert.Equal(30.0, Math.Abs(result.Range.LateralDifference), 1);
        }

        [Fact]
        public void AverageLaneLiesBetweenTwoParallelLanes()
        {
            var east = NorthLane().Select(p => new LocalTangentPlane(p.North, 4, 2)).ToList();

            var average = HelperFunctions.GetAverageLane(Reference, NorthLane().ToList(), Reference, east);

            Assert.All(average, p => Assert.Equal(2.0, p.East, 6));
            Assert.All(average, p => Assert.Equal(1.0, p.Down, 6));
        }

        [Fact]
        public void LaneDepartureRefusesALaneOfOnePoint()
        {
            var onePoint = new ReadOnlyCollection<LocalTangentPlane>(new List<LocalTangentPlane> { new LocalTangentPlane(0, 0, 0) });

            Assert.Throws<ArgumentException>(() => new LaneDeparture(Reference, onePoint, LaneType.Lane));
        }

        [Fact]
        public void AverageLaneKeepsTheFirstLaneWhenTheSecondHasTooFewPoints()
        {
            var first = NorthLane().ToList();

            Assert.Same(first, HelperFunctions.GetAverageLane(Reference, first, Reference, new List<LocalTangentPlane> { new LocalTangentPlane(0, 4, 0) }));
        }

        [Fact]
        public void LaneIsBuiltFromAVehicleTrack()
        {
            var track = Enumerable.Range(0, 30).Select(i => SampleAt(i, i * 2.0)).ToList();

            var lane = HelperFunctions.CreateLaneData(track, true, true, false);

            Assert.True(lane.NewData.Count > 10);
            Assert.All(lane.NewData, p => Assert.Equal(0.0, p.East, 2));
            Assert.Equal(58.0, lane.NewData.Last().North - lane.NewData.First().North, 1);
        }

        [Fact]
        public void EntrancePointDistanceIsFromTheVehicleCornerToThePoint()
        {
            // The entrance point 10 m north of its reference; the vehicle 30 m north of it, heading
            // north, its corner 2 m ahead of the antenna: the corner is 22 m past the point.
            var entrancePoint = new Melmevo.Libraries.Adas.Extensions.SimpleEntrancePoint(Reference, new LocalTangentPlane(10, 0, 0), "entrance");

            Assert.Equal(22.0, entrancePoint.DistanceTo(SampleAt(0, 30.0), new Point(2, 0)), 2);
        }

        // A post 60 m north of the reference, approached from the reference for 30 m.
        private static IVehicleSeparationResult ApproachThePost(VehicleSeparation separation)
        {
            var target = new StaticPoint("post");
            var targetPosition = new LocalTangentPlane(60, 0, 0).ToGeodetic(Reference);
            target.Latitude = targetPosition.Latitude * 180 / Math.PI;
            target.Longitude = targetPosition.Longitude * 180 / Math.PI;
            target.Height = targetPosition.Altitude;

            IVehicleSeparationResult result = null;
            for (int i = 0; i <= 30; i++)
            {
                // 36 km/h due north at 10 Hz: 1 m a sample.
                result = separation.GetData(SampleAt(i, i * 1.0), new List<Point> { new Point(0, 0) }, target);
            }

            return result;
        }

        private static Sample SampleAt(int index, double northMetres)
        {
            var position = new LocalTangentPlane(northMetres, 0, 0).ToGeodetic(Reference);
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", 36000 + (index * 0.1), VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("sats", 10, VBoxChannel.Satellites));
            standard.Channels.Add(new MelmevoChannel("latitude", position.Latitude * 180 / Math.PI * 60, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", position.Longitude * 180 / Math.PI * 60, VBoxChannel.Longitude));
            standard.Channels.Add(new MelmevoChannel("height", position.Altitude, VBoxChannel.Height));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", 36, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("heading", 0, VBoxChannel.Heading));
            var calculated = new CalculatedChannels();
            calculated.Channels.Add(new MelmevoChannel(VehicleSeparation.DistanceChannelName, northMetres, "m"));
            return new Sample(standard, calculated, new CanChannels());
        }
    }
}
