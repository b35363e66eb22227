/*
 * Supplies the R51 drive-by-noise plugin's settings-dependent setup to the multiple-runs test base
 * class: default graph axes, the channels the plugin computes itself, dashboard gauges, result
 * categories and the result table columns. Most of these are lazy iterators that read MySetting as
 * R51Settings each time they are enumerated, so what they yield follows the microphone, RPM, gear,
 * temperature and wind speed channels configured at that moment. LastHeading holds the state that
 * IsRunHeadingValid uses to accept or reject a run by the heading of a sample.
 */
namespace Melmevo.VBOXTestSuite.R51Test
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Controls;

    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Graph;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;

    using DashBoard = Melmevo.VBOXTestSuite.PluginBase.DashBoard;
    using MultipleRunsTest = Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

    /// <summary>
    /// The view model for the R51 test plugin
    /// </summary>
    [DataContract]
    [Melmevo.VBOXTestSuite.PluginBase.PluginViewModelAttribute(ProductIdentifier = "BAR")]
    public class R51TestViewModel : MultipleRunsTest.MultipleRunsTestViewModel<R51TestResult, R51LineResult>
    {
        /// <summary>
        /// Threshold for the result of AngleDegrees.DifferenceBetween in IsRunHeadingValid; a
        /// difference must be strictly greater than this, so a difference of exactly 10.0 rejects
        /// the run.
        /// </summary>
        internal const double HeadingDifferenceTolerance = 10.0;

        /// <summary>
        /// Appended to a microphone channel name to name its computed channel, for example a
        /// microphone channel named "Mic1" gives "Mic1_Corrected".
        /// </summary>
        internal const string CorrectedMicChannelSuffix = "_Corrected";

        /// <summary>
        /// Category keys are passed to ResultCategory in ResultCategoriesAvailable, and column keys
        /// name the dynamic result columns, so results must be stored under these exact strings to
        /// land in the right category or column.
        /// </summary>
        internal const string SteadySpeedResultCategoryKey = "SteadySpeed";
        internal const string WotResultCategoryKey = "WOT";
        internal const string AsepResultCategoryKey = "ASEP";
        internal const string Mic1AtLineColumnKey = "Mic1Line";
        internal const string Mic2AtLineColumnKey = "Mic2Line";
        internal const string Mic1MaxColumnKey = "Mic1Max";
        internal const string Mic2MaxColumnKey = "Mic2Max";
        internal const string RpmAtStartColumnKey = "RPMStart";
        internal const string RpmAtEndColumnKey = "RPMEnd";
        internal const string RpmAtLineColumnKey = "RPMLine";
        internal const string VelocityAtStartColumnKey = "VelocityStart";
        internal const string VelocityAtEndColumnKey = "VelocityEnd";
        internal const string VelocityAtLineColumnKey = "VelocityLine";
        internal const string GearColumnKey = "Gear";
        internal const string NoiseColumnKey = "Noise";
        internal const string AccelColumnKey = "Accel";
        internal const string AccelerationPpBbColumnKey = "AccelerationPpBb";
        internal const string LineAtMicrophoneKey = "LineAtMicrophone";
        internal const string MinimumTemperatureColumnKey = "MinimumTemperature";
        internal const string MaximumTemperatureColumnKey = "MaximumTemperature";
        /// <summary>
        /// Name of the internal channel that ChannelsComputedByPlugin yields whether or not
        /// R51Settings are present.
        /// </summary>
        internal const string HeadingResetChannelName = "HeadingResetChannel";

        /// <summary>
        /// Send report to RDL external database
        /// </summary>
        internal const bool SEND_REPORT_TO_EXTERNAL_RDL = false;

        /// <summary>
        /// While this is null, IsRunHeadingValid accepts any sample heading when the settings are
        /// R51Settings.
        /// </summary>
        internal double? LastHeading { get; set; }

        /// <summary>
        /// Element type matches R51ReportData, which ReportDatabaseTypes also lists.
        /// </summary>
        internal List<R51ReportData> ReportData { get; set; }

        /// <summary>
        /// Element type matches R51ReportGraphData, which ReportDatabaseTypes also lists.
        /// </summary>
        internal List<R51ReportGraphData> ReportGraphData { get; set; }

        /// <inheritdoc/>
        public override string Description => Properties.Resources.Description;

        /// <inheritdoc />
        public override PluginViewModelBase.Category PluginCategory => Category.DriveByNoise;

        /// <inheritdoc />
        public override string Title => Properties.Resources.Title;

        /// <inheritdoc/>
        public override MelmevoChannel GraphDefaultXAxis => new MelmevoChannel(ChannelNames.Distance);

        /// <inheritdoc/>
        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            // Yields nothing when the settings are not R51Settings, otherwise up to two axes,
            // microphone 1 before microphone 2, skipping any microphone that is null or empty.
            get
            {
                var settings = this.MySetting as R51Settings;
                if (settings != null)
                {
                    if (settings.MicrophoneChannel1 != null && !settings.MicrophoneChannel1.IsEmpty)
                    {
                        yield return new DefaultYAxisChannel(settings.MicrophoneChannel1.Channel);
                    }

                    if (settings.MicrophoneChannel2 != null && !settings.MicrophoneChannel2.IsEmpty)
                    {
                        yield return new DefaultYAxisChannel(settings.MicrophoneChannel2.Channel);
                    }
                }
            }
        }

        /// <inheritdoc/>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            // Adds one corrected channel for each configured microphone, using that microphone's
            // units, and then always adds the heading reset channel, even when the settings are
            // not R51Settings.
            get
            {
                var settings = this.MySetting as R51Settings;
                if (settings != null)
                {
                    if (settings.MicrophoneChannel1 != null && !settings.MicrophoneChannel1.IsEmpty)
                    {
                        // Corrected mic channel
                        yield return new PluginDefinedChannel(new MelmevoChannel(settings.MicrophoneChannel1.ChannelName + CorrectedMicChannelSuffix, 0.0, settings.MicrophoneChannel1.Units));
                    }

                    if (settings.MicrophoneChannel2 != null && !settings.MicrophoneChannel2.IsEmpty)
                    {
                        // Corrected mic channel
                        yield return new PluginDefinedChannel(new MelmevoChannel(settings.MicrophoneChannel2.ChannelName + CorrectedMicChannelSuffix, 0.0, settings.MicrophoneChannel2.Units));
                    }
                }

                // This channel is used internally by this plugin and is not really for display.
                yield return new PluginDefinedChannel(new MelmevoChannel(HeadingResetChannelName));
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<DashBoard.DefaultGaugeLayout> DefaultGaugeLayouts
        {
            // Both gauges use an empty channel name and pick their channel by a VBoxChannel or
            // VBoxChannel2 identifier, speed first and engine RPM second.
            get
            {
                yield return new DashBoard.DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Speed), new Point(0.1, 0.3));
                yield return new DashBoard.DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0.0, VBoxChannel2.EngineRpm), new Point(0.6, 0.3));
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<MultipleRunsTest.ResultCategory> ResultCategoriesAvailable
        {
            // Categories are yielded in the order WOT, steady speed, ASEP; each pairs a key
            // constant with a localized caption found by resource name.
            get
            {
                yield return new MultipleRunsTest.ResultCategory(WotResultCategoryKey, new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.WOTResultCategory)));
                yield return new MultipleRunsTest.ResultCategory(SteadySpeedResultCategoryKey, new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.SteadySpeedResultCategory)));
                yield return new MultipleRunsTest.ResultCategory(AsepResultCategoryKey, new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.ASEPResultCategory)));
            }
        }

        /// <inheritdoc/>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            // Six columns are always yielded; the others depend on which channels are configured
            // when the getter is enumerated, so a settings change alters the column set on the
            // next enumeration.
            get
            {
                // Velocity at Start
                yield return new TestConfigBasedColumnInfo(VelocityAtStartColumnKey, ParameterUnitType.Speed, new MultipleRunsTest.ResultColumnAttribute(2), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.VelocityAtStart)));

                // Velocity at Mid
                yield return new TestConfigBasedColumnInfo(VelocityAtLineColumnKey, ParameterUnitType.Speed, new MultipleRunsTest.ResultColumnAttribute(3), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.VelocityAtMid)));

                // Velocity at End
                yield return new TestConfigBasedColumnInfo(VelocityAtEndColumnKey, ParameterUnitType.Speed, new MultipleRunsTest.ResultColumnAttribute(4), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.VelocityAtEnd)));

                // Acceleration
                yield return new TestConfigBasedColumnInfo(AccelColumnKey, ParameterUnitType.Acceleration, new MultipleRunsTest.ResultColumnAttribute(13), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.AccelerationColumnCaption)));

                // Acceleration PP/BB
                yield return new TestConfigBasedColumnInfo(AccelerationPpBbColumnKey, ParameterUnitType.Acceleration, new MultipleRunsTest.ResultColumnAttribute(17), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.AccelerationPpBbColumnCaption)));

                // Noise
                yield return new TestConfigBasedColumnInfo(NoiseColumnKey, ParameterUnitType.None, new MultipleRunsTest.ResultColumnAttribute(14), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.NoiseColumnCaption)));

                // When the settings are not R51Settings, the table gets only the six fixed columns
                // above.
                var settings = this.MySetting as R51Settings;
                if (settings != null)
                {
                    // MIC 1 Max
                    if (settings.MicrophoneChannel1 != null && !settings.MicrophoneChannel1.IsEmpty)
                    {
                        // The caption resource is found by the key string itself, so a resource
                        // named exactly "Mic1Max" must exist.
                        yield return new TestConfigBasedColumnInfo(Mic1MaxColumnKey, ParameterUnitType.Sound, new MultipleRunsTest.ResultColumnAttribute(6), new ResourceMapper(typeof(Properties.Resources), Mic1MaxColumnKey));
                    }

                    // MIC 2 Max
                    if (settings.MicrophoneChannel2 != null && !settings.MicrophoneChannel2.IsEmpty)
                    {
                        // As with microphone 1, the caption resource must be named exactly
                        // "Mic2Max".
                        yield return new TestConfigBasedColumnInfo(Mic2MaxColumnKey, ParameterUnitType.Sound, new MultipleRunsTest.ResultColumnAttribute(8), new ResourceMapper(typeof(Properties.Resources), Mic2MaxColumnKey));
                    }

                    // RPM at start, end and at line
                    if (settings.RPMChannel != null && !settings.RPMChannel.IsEmpty)
                    {
                        // The start, line and end RPM columns share one condition, so they appear
                        // or disappear together.
                        yield return new TestConfigBasedColumnInfo(RpmAtStartColumnKey, ParameterUnitType.IntegerDataWithoutUnit, new MultipleRunsTest.ResultColumnAttribute(9), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.RPMAtStart)));
                        yield return new TestConfigBasedColumnInfo(RpmAtLineColumnKey, ParameterUnitType.IntegerDataWithoutUnit, new MultipleRunsTest.ResultColumnAttribute(10), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.RPMAtMid)));
                        yield return new TestConfigBasedColumnInfo(RpmAtEndColumnKey, ParameterUnitType.IntegerDataWithoutUnit, new MultipleRunsTest.ResultColumnAttribute(11), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.RPMAtEnd)));
                    }

                    // Gear - chose not to aggregate since this seems to be a nominal value that won't change from sample to sample
                    // Using mode could often result in no common "most" gear value though which would result in blanking the cell
                    if (settings.Gear != null && !settings.Gear.IsEmpty)
                    {
                        yield return new TestConfigBasedColumnInfo(GearColumnKey, ParameterUnitType.None, new MultipleRunsTest.ResultColumnAttribute(12), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Gear)));
                    }

                    // MinimumTemperature and MaximumTemperature
                    if (settings.Temperature != null && !settings.Temperature.IsEmpty)
                    {
                        // Minimum and maximum temperature are both tied to the single Temperature
                        // setting.
                        yield return new TestConfigBasedColumnInfo(MinimumTemperatureColumnKey, ParameterUnitType.Temperature, new MultipleRunsTest.ResultColumnAttribute(15), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Column_MinimumTemperature)));
                        yield return new TestConfigBasedColumnInfo(MaximumTemperatureColumnKey, ParameterUnitType.Temperature, new MultipleRunsTest.ResultColumnAttribute(16), new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Column_MaximumTemperature)));
                    }

                    // Wind Speed column
                    if (settings.WindSpeed != null && !settings.WindSpeed.IsEmpty)
                    {
                        // Unlike the other columns, this one is built from the configured channel
                        // object rather than from a key and a caption resource.
                        yield return new TestConfigBasedColumnInfo(settings.WindSpeed, new MultipleRunsTest.ResultColumnAttribute(17));
                    }
                }
            }
        }

        /// <summary>
        /// Lists the two report record types, matching the element types of ReportData and
        /// ReportGraphData.
        /// </summary>
        protected override IEnumerable<Type> ReportDatabaseTypes
        {
            get
            {
                yield return typeof(R51ReportData);
                yield return typeof(R51ReportGraphData);
            }
        }

        /// <inheritdoc/>
        protected override MultipleRunsTest.OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode => MultipleRunsTest.OnlineTestRunsCheckingMode.AllValid;

        /// <inheritdoc/>
        protected override bool CanShowSettingsDialogOnPluginAddWithoutSessionsInOfflineMode => false;

        /// <inheritdoc/>
        protected override bool ReportOnAllSessions => true;

        /// <summary>
        /// Raises PropertyChanged by a literal name, so the string must match the bound property
        /// exactly; renaming that property without changing this string would stop the heading text
        /// from updating.
        /// </summary>
        public void RefreshHeadingText()
        {
            this.OnPropertyChanged("HeadingWithParametersToDisplay");
        }

        /// <summary>
        /// Decides whether a sample's heading is far enough from LastHeading for the run to count.
        /// Some R51Settings cases skip the comparison; otherwise the run is accepted only when the
        /// angle difference exceeds HeadingDifferenceTolerance.
        /// </summary>
        private bool IsRunHeadingValid(Sample sample)
        {
            if (this.MySetting is R51Settings settings)
            {
                // Any one of these accepts the run without a heading comparison: a start condition
                // that is a channel, exactly one gate, or no recorded LastHeading. The conditions
                // short-circuit from left to right, and a null StartOn or Gates counts as false.
                if ((settings.StartOn?.IsChannel() == true) || ((settings.Gates != null) && (settings.Gates.Count == 1)) || (this.LastHeading == null))
                {
                    return true;
                }
            }

            // A sample with no heading is compared as 0.0; when the settings are not R51Settings
            // and LastHeading is null, LastHeading is also taken as 0.0.
            double heading = ((double?)sample.GetHeading()) ?? 0.0;
            return AngleDegrees.DifferenceBetween(heading, this.LastHeading ?? 0.0, true) > HeadingDifferenceTolerance;
        }
    }
}
