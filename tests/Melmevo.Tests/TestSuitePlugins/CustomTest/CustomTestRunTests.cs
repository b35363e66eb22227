using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.CustomTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.CustomTest
{
    /// <summary>
    /// A custom test run as a user sets one up: a new Custom test (its settings made by the plug-in
    /// base) with the start and end conditions set (speed at or over 20 km/h, then at or over
    /// 80 km/h), found by the test setups of the plug-in's own service; the run result, in its plug-in's grid area, takes its time and distance as its
    /// OnResultRecieved does (neither condition is a gate or time event, so the distance is the
    /// test setup's).
    /// </summary>
    public class CustomTestRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            return new Sample(standard, new CalculatedChannels(), new CanChannels());
        }

        private static void SpeedAtOrOver(CustomChannelSettingCollection group, double kmh)
        {
            var speed = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));
            var item = group.Items.Single();
            item.SelectedItem = new CustomChannelItem(false, false, null, null, null, speed);
            item.ChannelConditionType = Melmevo.VBOXTestSuite.CustomTest.ConditionType.GreaterThanOrEqualTo;
            item.Value = kmh;
        }

        [Fact]
        public void RunBetweenTheUsersSpeedConditionsGivesItsTimeAndDistance()
        {
            var plugin = VboRun.NewTest(new CustomTestViewModel());
            plugin.LogRate = 10;
            var settings = VboRun.Settings<CustomTestSettings>(plugin);
            SpeedAtOrOver(settings.StartConditions.Single(), 20);
            SpeedAtOrOver(settings.EndConditions.Single(), 80);

            // 10 Hz, 10 km/h rising by 2 km/h a sample: 20 km/h at 0.5 s, 80 km/h at 3.5 s.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 50; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 10 + (2 * i)));
            }

            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin));
            VboRun.Feed(new[] { setup }, samples);

            // The test service keeps only runs longer than a sample period.
            ITestService service = (ITestService)plugin.GetService();
            var kept = Assert.Single(setup.Results, r => service.IsTestRunResultFitToBeIncluded(plugin, setup, r));
            var run = new CustomTestResult { Parent = new ResultGridAreaViewModel<CustomTestResult, CustomTestLineResult>(plugin, null) };
            run.GotResult(setup, kept, new List<GridColumnInfo>());

            // 3.0 s from 20 to 80 km/h; at a mean 50 km/h (13.89 m/s) for 3 s the car covers 41.67 m.
            Assert.Equal(3.0, (double)run.Time.Value, 2);
            Assert.Equal(41.67, (double)run.Distance.Value, 1);
        }

        [Fact]
        public void FilterMenuOfAnEmptyCellOffersEqualToAndContains()
        {
            // A run whose time is not known yet: its Time cell in the results grid is empty.
            var plugin = VboRun.NewTest(new CustomTestViewModel());
            var area = new ResultGridAreaViewModel<CustomTestResult, CustomTestLineResult>(plugin, null);
            var run = new CustomTestResult { Parent = area };
            var time = area.GridColumns.Single(c => c.BindingPropertyName == nameof(CustomTestResult.Time));

            // The cell's menu, as the grid builds it when the cell is right-clicked.
            var items = new GridCellDetail(area, run, time).Items;

            Assert.Equal(new[] { GridCellDetail.FilterCondition.EqualTo, GridCellDetail.FilterCondition.Contains }, items.Select(i => i.CommandParam).ToArray());
        }
    }
}
