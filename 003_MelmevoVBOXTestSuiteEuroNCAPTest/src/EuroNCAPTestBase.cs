/*
 * Supplies the shared view model behaviour for the Euro NCAP multiple-run tests: the extra
 * channels the plugin computes, two default dashboard gauges and the dynamic result columns. The
 * channel list and the column list both cast MySetting to EuroNCAPSettingsBase, and whether an FCW
 * channel is configured decides which channels and columns appear. Column positions shift by one
 * for the CCRb view model, and the relative impact speed column is left out for CCRs. The internal
 * properties hold filters and the last channel values for use by derived test code.
 */
namespace Melmevo.VBOXTestSuite.EuroNCAPTest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Melmevo.Core;
    using Core.Filters;
    using PluginBase;
    using PluginBase.MultipleRunsTest;
    using DataSource;
    using WPF.Controls;
    using Properties;
    using PluginBase.DashBoard;

    /// <summary>
    ///     Base view model class for the euro NCAP tests
    /// </summary>
    [DataContract]
    public abstract class EuroNCAPTestBase<T, L> : MultipleRunsTestViewModel<T, L>
      where T : EuroNCAPTestResultBase
      where L: EuroNCAPLineResultBase
    {
        /// <summary>
        /// Nullable, so an unset value stays distinct from a recorded zero.
        /// </summary>
        internal Double? PrevFccChannelValue { get; set; }

        /// <summary>
        /// No filter instance is created here, so both filter properties stay null until something
        /// else assigns them.
        /// </summary>
        internal ButterworthFilter AccelFilter { get; set; }

        internal ButterworthFilter YawRateFilter { get; set; }

        internal Double? SourceSpeedChnlValue { get; set; }

        internal Double? TargetSpeedChnlValue { get; set; }
        
        /// <summary>
        /// Three states: null means not yet known, otherwise true or false.
        /// </summary>
        internal Boolean? HasImu { get; set; }

       /// <summary>
        /// Gets the channel list which is to be computed by this plugin to display during the display channel setting
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // Because this getter is an iterator, the cast runs on first enumeration rather
                // than when the property is read, and it throws if MySetting is not a
                // EuroNCAPSettingsBase.
                var euroNCAPSettings = (EuroNCAPSettingsBase)MySetting;

                yield return new PluginDefinedChannel(new MelmevoChannel("TimeToCollision", 0.0));
                yield return new PluginDefinedChannel(new MelmevoChannel("TargetSpd", 0.0));
                yield return new PluginDefinedChannel(new MelmevoChannel("SourceTargetRange", 0.0), null, false);

                yield return new PluginDefinedChannel(new MelmevoChannel("sv-tg1-SpeedDiff", 0.0, "kmh"));

                yield return new PluginDefinedChannel(new MelmevoChannel("FilteredLngAccel", 0.0, "g"), null, false);
                yield return new PluginDefinedChannel(new MelmevoChannel("FilteredYawRate", 0.0), null, false);

                // The null check comes first so IsEmpty is never read on a null channel; only a
                // set, non-empty FCW channel adds the ForwardCollisionChange channel.
                if (euroNCAPSettings.FCWChannel != null && !euroNCAPSettings.FCWChannel.IsEmpty)
                {
                    yield return new PluginDefinedChannel(new MelmevoChannel("ForwardCollisionChange", 0.0), null, false);
                }
            }
        }
        
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // The two gauges share the vertical position 0.30 and differ only horizontally,
                // 0.1 versus 0.6, so they sit side by side.
                yield return new DefaultGaugeLayout(new MelmevoChannel(String.Empty, 0.0, VBoxChannel.Speed), new System.Windows.Point(0.1, 0.30), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(String.Empty, 0.0, VBoxChannel.Distance), new System.Windows.Point(0.6, 0.30), DashboardDataMode.DisplayValue);
            }
        }

        /// <summary>
        /// Gets the list of channel info for the dynamic columns in test result view. This list varies from one test type to another.
        /// </summary>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // The offset is 1 only for the CCRb view model and moves every column below one
                // place along, for example T_IMP from 2 to 3.
                int columnOffset = (object)this is CCRb.EuroNCAPCCRbTestViewModel ? 1 : 0;
                EuroNCAPSettingsBase euroNCAPSettings = (EuroNCAPSettingsBase)this.MySetting;

                if (euroNCAPSettings.FCWChannel != null && !euroNCAPSettings.FCWChannel.IsEmpty)
                {
                    // The FCW pair takes positions 1.2 and 1.4, the same ones the AEB pair uses in
                    // the else branch, so exactly one of the two pairs fills those slots.
                    yield return new TestConfigBasedColumnInfo("FCWStartTime", ParameterUnitType.Time, new ResultColumnAttribute(1.2 + columnOffset), new ResourceMapper(typeof(Resources), "FCWTimeResultColumnCaption"), false);
                    yield return new TestConfigBasedColumnInfo("T_FCWRange", ParameterUnitType.Distance, new ResultColumnAttribute(1.4 + columnOffset), new ResourceMapper(typeof(Resources), "RangeFCWResultColumnCaption"), false);
                }
                else
                {
                    yield return new TestConfigBasedColumnInfo("T_AEBTime", ParameterUnitType.Time, new ResultColumnAttribute(1.2 + columnOffset), new ResourceMapper(typeof(Resources), "AEBTimeResultColumnCaption"), false);
                    yield return new TestConfigBasedColumnInfo("T_AEBRange", ParameterUnitType.Distance, new ResultColumnAttribute(1.4 + columnOffset), new ResourceMapper(typeof(Resources), "RangeAEBResultColumnCaption"), false);
                }

                yield return new TestConfigBasedColumnInfo("T_IMP", ParameterUnitType.Time, new ResultColumnAttribute(2 + columnOffset), new ResourceMapper(typeof(Resources), "TImpactResultColumnCaption"), false);
                yield return new TestConfigBasedColumnInfo("R_MIN", ParameterUnitType.Distance, new ResultColumnAttribute(3 + columnOffset), new ResourceMapper(typeof(Resources), "RangeMinResultColumnCaption"), false);
                // The unit comes from the configured yaw rate channel and falls back to "degree/s"
                // when that channel is null; the steering velocity column below follows the same
                // rule.
                yield return new TestConfigBasedColumnInfo("Y_MAXMIN", ParameterUnitType.None, new ResultColumnAttribute(4 + columnOffset, euroNCAPSettings.YawRateChannel != null ? euroNCAPSettings.YawRateChannel.Units : "degree/s"), new ResourceMapper(typeof(Resources), "YawRateMaxMinColumnCaption"), false);
                yield return new TestConfigBasedColumnInfo("SV_MAXMIN", ParameterUnitType.None, new ResultColumnAttribute(5 + columnOffset, euroNCAPSettings.SteeringVelocityChannel != null ? euroNCAPSettings.SteeringVelocityChannel.Units : "degree/s"), new ResourceMapper(typeof(Resources), "SteeringWheelMaxMinColumnCaption"), false);
                yield return new TestConfigBasedColumnInfo("V_IMP", ParameterUnitType.Speed, new ResultColumnAttribute(6 + columnOffset), new ResourceMapper(typeof(Resources), "VImpactColumnCaption"), false);

                // CCRs gets no relative impact speed column, and because later columns keep their
                // fixed positions, position 7 is left without a column for that test.
                if (!((object)this is CCRs.EuroNCAPCCRsTestViewModel))
                {
                    yield return new TestConfigBasedColumnInfo("V_RELIMP", ParameterUnitType.Speed, new ResultColumnAttribute(7 + columnOffset), new ResourceMapper(typeof(Resources), "VRelImpactColumnCaption"), false);
                }

                yield return new TestConfigBasedColumnInfo("LatDev", ParameterUnitType.Distance, new ResultColumnAttribute(8 + columnOffset), new ResourceMapper(typeof(Resources), "LateralDeviationColumnCaption"), false);
                // This is the last column, at position 9, or 10 for CCRb.
                yield return new TestConfigBasedColumnInfo("VUT_Speed_Var", ParameterUnitType.Speed, new ResultColumnAttribute(9 + columnOffset), new ResourceMapper(typeof(Resources), "VUTSpeedVarColumnCaption"), false);
            }
        }
    }
}
