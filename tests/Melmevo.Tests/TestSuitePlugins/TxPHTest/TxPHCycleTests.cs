using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.TestConditions.Mining;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.TxPHTest;
using Xunit;
using Geodetic = Melmevo.Geodetics.Geodetic;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

namespace Melmevo.Tests.TestSuitePlugins.TxPHTest
{
    /// <summary>
    /// One haul cycle as a user sets up a TxPH test: a new test (its settings made by the plug-in
    /// base), the load and dump areas drawn on the map, the truck's weights and axles given in the
    /// session's data (made as the base makes it for a session, of the plug-in's session data
    /// class); the plug-in's own service makes the cycle finder, a VBO file of the haul is opened
    /// as the program opens it, its records reach the finder as the session's grid passes them and
    /// the run result reads the cycle as the grid hands it over: loaded from leaving the load area to
    /// moving off after the dump, empty from there to leaving the load area again, the front
    /// axle's TxPH time weighted. The session's information holds WPF types, so the grid area
    /// here gives the session data itself. Under Mono 015's catalogue does not compose the plug-in
    /// (its tyre dialog is a WPF Window, which the test run's stand-in leaves out), so the new test
    /// is made from the view model's class.
    /// </summary>
    public class TxPHCycleTests
    {
        // One degree of longitude on the equator, in metres.
        private const double MetresPerDegree = 111319.49;

        private sealed class Grid : ResultGridAreaViewModel<TxPHTestResult, TxPHLineResult>
        {
            private readonly SessionDataBase data;

            public Grid(TxPHTestViewModel plugin, SessionDataBase data) : base(plugin, null) => this.data = data;

            public override SessionDataBase SessionData => data;
        }

        // The haul logged at 1 Hz from 10:00:00 on the equator: each second's speed (km/h) and
        // metres east of the reference, the longitude in minutes west as a VBO file holds it.
        private static void WriteVbo(string path, IEnumerable<(double Kmh, double East)> haul)
        {
            var text = new StringBuilder("File created on 14/12/2026 @ 10:00:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\n\r\n[column names]\r\nsats time lat long velocity\r\n\r\n[data]\r\n");
            int second = 0;
            foreach (var (kmh, east) in haul)
            {
                text.AppendFormat(CultureInfo.InvariantCulture, "008 10{0:00}{1:00.00} +00000.00000 {2:+00000.00000;-00000.00000} {3:000.000}\r\n", second / 60, second % 60, -east / MetresPerDegree * 60, kmh);
                second++;
            }
            File.WriteAllText(path, text.ToString());
        }

        // A 110 m square drawn on the map about a point east of the reference, put in a category.
        private static void DrawArea(TxPHTestSettings settings, double eastCentre, string category)
        {
            var corners = new List<LocalTangentPlane> { new LocalTangentPlane(-55, eastCentre - 55), new LocalTangentPlane(-55, eastCentre + 55), new LocalTangentPlane(55, eastCentre + 55), new LocalTangentPlane(55, eastCentre - 55) };
            settings.AddArea(Geodetic.FromDegrees(0, 0, 0), corners).CategoryKey = category;
        }

        [Fact]
        public async Task OneCycleGivesItsLoadedAndEmptyTimesAndSpeedsAndTheFrontAxleTimeWeightedTxPH()
        {
            var plugin = VboRun.NewTest(new TxPHTestViewModel());
            var settings = VboRun.Settings<TxPHTestSettings>(plugin);
            settings.MinimumLoadTime = 20;
            DrawArea(settings, 0, "Load");
            DrawArea(settings, 1000, "Dump");

            // 200 t empty, 300 t payload; the front axle (2 tyres) carries 50 % empty and 40 % loaded.
            var sessionData = (TxPHSessionData)Activator.CreateInstance(plugin.SessionDataType);
            sessionData.PopulateSessionValues(null, plugin);
            sessionData.EmptyVehicleWeight = 200;
            sessionData.Payload = 300;
            sessionData.FrontEmptyVehicleDistribution = 50;
            sessionData.FrontLoadedVehicleDistribution = 40;
            sessionData.RearEmptyVehicleDistribution = 50;
            sessionData.RearLoadedVehicleDistribution = 60;
            var setup = Assert.IsType<TxPHGetCycles>(Assert.Single(VboRun.Setups(plugin, sessionData)));

            await FeedHaulAsync(setup);

            var run = new TxPHTestResult { Parent = new Grid(plugin, sessionData) };
            run.GotResult(setup, Assert.Single(setup.Results), new List<GridColumnInfo>());

            // Loaded from moving off in the load area (25 s) to moving off after the dump (135 s):
            // 110 s, 100 samples at 36 km/h and 10 stopped, 32.73 km/h; empty from there to moving
            // off in the load area again (260 s): 125 s, 100 samples at 36 km/h and 25 stopped,
            // 28.8 km/h. Front tyre load loaded 500 t x 40 % / 2 = 100 t, empty 200 t x 50 % / 2 =
            // 50 t; time weighted (100 x 32.73 x 110 + 50 x 28.8 x 125) / 235 = 540000 / 235 =
            // 2297.87 tkm/h.
            Assert.Equal(235, (double)run.Time.Value, 6);
            Assert.Equal(110, (double)run.TimeLoaded.Value, 6);
            Assert.Equal(125, (double)run.TimeEmpty.Value, 6);
            Assert.Equal(3600.0 / 110, (double)run.AverageLoadedSpeedKmh.Value, 6);
            Assert.Equal(28.8, (double)run.AverageEmptySpeedKmh.Value, 6);
            TestRunResultBase row = run;
            Assert.Equal(2297.87, (double)(IntegerDataWithoutUnit)row.GetLateBindingPropertyValue("TxPHFrontAxle"), 2);
        }

        [Fact]
        public async Task ATruckThatLeavesTheLoadAreaAsItMovesOffIsLoaded()
        {
            var plugin = VboRun.NewTest(new TxPHTestViewModel());
            var settings = VboRun.Settings<TxPHTestSettings>(plugin);
            settings.MinimumLoadTime = 20;
            // The load area ends 5 m east of where the truck stops, so its first step off takes it out.
            DrawArea(settings, -50, "Load");
            DrawArea(settings, 1000, "Dump");
            var sessionData = (TxPHSessionData)Activator.CreateInstance(plugin.SessionDataType);
            sessionData.PopulateSessionValues(null, plugin);
            sessionData.EmptyVehicleWeight = 200;
            sessionData.Payload = 300;
            var setup = Assert.IsType<TxPHGetCycles>(Assert.Single(VboRun.Setups(plugin, sessionData)));

            await FeedHaulAsync(setup);

            var run = new TxPHTestResult { Parent = new Grid(plugin, sessionData) };
            run.GotResult(setup, Assert.Single(setup.Results), new List<GridColumnInfo>());

            // Loaded from moving off at 25 s to moving off after the dump at 135 s, empty to 260 s.
            Assert.Equal(110, (double)run.TimeLoaded.Value, 6);
            Assert.Equal(125, (double)run.TimeEmpty.Value, 6);
        }

        private static async Task FeedHaulAsync(TxPHGetCycles setup)
        {
            // 1 Hz: 25 s stopped in the load area, 36 km/h east to the dump area 1 km away, 10 s
            // stopped there, 36 km/h back, 25 s stopped in the load area, then off again.
            var haul = new List<(double Kmh, double East)>();
            double east = 0;
            for (int t = 0; t <= 280; t++)
            {
                bool stopped = t < 25 || (t >= 125 && t < 135) || (t >= 235 && t < 260);
                if (!stopped)
                {
                    east += (t < 125 || t >= 260) ? 10 : -10;
                }

                haul.Add((stopped ? 0 : 36, east));
            }

            string path = Path.Combine(Path.GetTempPath(), "txph-" + Guid.NewGuid().ToString("N") + ".vbo");
            WriteVbo(path, haul);
            try
            {
                VboRun.Feed(await VboRun.OpenAsync(path), new[] { setup });
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
