/*
 * Describes the lane change test plugin to the host. It supplies a title and description from
 * resources and the ADAS category, and it opens no settings dialog when the plugin is added. It
 * also gives default displays: two graph Y axes, two angular dashboard gauges and four extra
 * result columns taken from one channel. The three display sequences are iterators, so each
 * enumeration builds fresh channel objects. The class is a DataContract and a plugin view model
 * for product BAW.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.LaneChangeTest
{
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAW")]
    public class LaneChangeTestViewModel : MultipleRunsTestViewModel<LaneChangeTestResult, LaneChangeLineResult>
    {
       
        #region Properties

        public override string Description
        {
            get
            {
                return Properties.Resources.Description;
            }
        }

        public override PluginBase.PluginViewModelBase.Category PluginCategory
        {
            get
            {
                return PluginBase.PluginViewModelBase.Category.ADAS;
            }
        }

        public override string Title
        {
            get
            {
                return Properties.Resources.Title;
            }
        }

        protected override bool CanShowSettingsDialogOnPluginAdd { get { return false; } }

        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                // The first axis holds one channel, given by its VBoxChannel2 value with an empty
                // name; the second axis groups both yaw rate channels in one list.
                yield return new DefaultYAxisChannel(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Gps_Range_N));
                // These channels are named through ChannelNames with an empty third argument, the
                // reverse of how Gps_Range_N is given above.
                yield return new DefaultYAxisChannel(new List<MelmevoChannel> { new MelmevoChannel (ChannelNames.IMUYawRate, 0, string.Empty),
                    new MelmevoChannel (ChannelNames.TwinAntennaYawRate, 0, string.Empty)});
            }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Both gauges share y = 0.3 and differ only in x (0.1 for speed, 0.6 for
                // Gps_Range_N).
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new System.Windows.Point(0.1, 0.3), DashboardDataMode.AngularMeter);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Gps_Range_N), new System.Windows.Point(0.6, 0.3), DashboardDataMode.AngularMeter);
            }
        }

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // Four columns from the same Gps_Range_N channel, numbered 4 to 7, take in turn
                // its end value, start value, minimum and maximum. They follow the run result's
                // own columns 1.0 and 3.0.
                yield return new TestConfigBasedColumnInfo(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Gps_Range_N)), new ResultColumnAttribute(4), eAggregateMode.EndValue);
                yield return new TestConfigBasedColumnInfo(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Gps_Range_N)), new ResultColumnAttribute(5), eAggregateMode.StartValue);
                yield return new TestConfigBasedColumnInfo(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Gps_Range_N)), new ResultColumnAttribute(6), eAggregateMode.Minimum);
                yield return new TestConfigBasedColumnInfo(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Gps_Range_N)), new ResultColumnAttribute(7), eAggregateMode.Maximum);            
            }
        }

        #endregion Properties
    }
}
