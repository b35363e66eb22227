using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest;

/// <summary>
///     View model for the Coastdown WLTP Test.
/// </summary>
/// <seealso cref="Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.MultipleRunsTestViewModel{CoastdownWLTPTestResult, CoastdownWLTPLineResult}" />
[DataContract]
[PluginViewModel(ProductIdentifier = "WLT")]
public class CoastdownWLTPTestViewModel
    : MultipleRunsTestViewModel<CoastdownWLTPTestResult, CoastdownWLTPLineResult>
{
    #region Constants

    internal const string VB6ProgrammeCompatibleDataRelativePathWithCommonAppData = "\\Melmevo\\VBOXTestSuite\\SaeJ2263";
    internal const string SpeedQualityGaugeKey = "SpeedQuality";
    internal const string TemperatureMinDynPropertyName = "TemperatureMin";
    internal const string TemperatureMaxDynPropertyName = "TemperatureMax";
    internal const string ForceChannelName = "Force";
    internal const string DirectionDeviationChannelName = "DirectionDeviation";
    internal const string DirectionDeviationFromFirstRunChannelName = "DirectionDifferenceFromFirstRun";
    /// <summary>
    /// Tolerance for heading deviation, in degrees.
    /// </summary>
    internal const double AngleDeviationToleranceInDegree = 15;
    internal const string TriggerChannelUsedForTest = "TriggerChannelOnOff";
    internal const string RelativeWindSpeedChannelName = "Relative_WindSpeed";
    internal const string HeadWindChannelName = "HeadWind";
    internal const string CrossWindChannelName = "CrossWind";
    internal const string ConvergeCommandKey = "converge";
    /// <summary>
    /// Number of pairs of runs that must exist before a report can be produced.
    /// </summary>
    internal const int PairOfRunsRequiredForReport = 1;
    /// <summary>
    /// Suffix added to a source channel name to form the name of its calibrated channel.
    /// </summary>
    internal const string CalibratedChannelCustomPostFix = "_Calibrated";

    #endregion

    #region Internal Properties

    /// <summary>
    ///     Gets or sets the result of the last Run that was initiated and needs to be completed.
    /// </summary>
    internal CoastdownWLTPTestResult LastRunInitiated { get; set; }

    /// <summary>
    ///     Gets or sets the result of the last Run that was completed and used for real-time data display.
    /// </summary>
    internal CoastdownWLTPTestResult LastRunCompleted { get; set; }

    /// <summary>
    ///     Gets or sets the list of Speeds records found in the <see cref="LastRunInitiated" />.TimeRange.
    /// </summary>
    internal List<double> SpeedsInTimeRange { get; set; }

    /// <summary>
    ///     Gets or sets the length of a sliding window that moves through the <see cref="SpeedsInTimeRange" /> to find the best
    ///     speed quality.
    /// </summary>
    internal int SampleRangeLengthForSpeedQuality { get; set; }

    /// <summary>
    ///     Gets or sets the heading at the time test started.
    ///</summary>
    /// <value>
    ///     The test started heading.
    /// </value>
    internal double? TestStartedHeading { get; set; }

    /// <summary>
    ///     Gets or sets the heading of the first record of the initial trigger channel group.
    ///</summary>
    /// <value>
    ///     The initial test heading.
    /// </value>
    internal double? InitialTestHeading { get; set; }

    /// <summary>
    ///     Gets or sets the previous record in a trigger group.
    /// </summary>
    /// <value>
    ///     The previous record in trigger channel group.
    /// </value>
    internal ChannelsRecord PrevRecordInTriggerChannelGroup { get; set; }

    #endregion

    #region Public Properties

    /// <summary>
    ///     Gets an UI friendly description of the type of result categories that will be present in the result grid.
    /// </summary>
    public override IEnumerable<ResultCategory> ResultCategoriesAvailable
    {
        get
        {
            // A cast of null gives null, which the next check handles. Settings of any other type
            // make the cast throw. Because this is an iterator, the current settings are read
            // again on every enumeration, so the categories follow any change to the settings.
            var settings = (CoastDownWLTPSettings)MySetting;

            // With no settings or no coastdown conditions, no result categories are produced and
            // the sequence is empty.
            if (settings != null && settings.CoastDownConditions != null)
            {
                foreach (var condition in settings.CoastDownConditions)
                {
                    // The overlap flag is worked out separately for each condition and passed to
                    // its result category.
                    var hasOverlapping = settings.HasOverlapRegionAfterSpeedRangeIndex(condition);

                    yield return new ResultCategory(condition.CategoryID, new ResourceMapper(condition.CategoryDisplay), hasOverlapping);
                }
            }
        }
    }

    /// <summary>
    ///     When overridden in a derived class, gets the width of each result category tab button
    /// </summary>
    protected override double ResultCategoryTabButtonWidth
    {
        // Fixed width in device-independent units for every result category tab button.
        get { return 160; }
    }

    /// <summary>
    ///     Gets a collection of <see cref="TestConfigBasedColumnInfo" />s to indicate additional test
    ///     configuration-specific columns that contain summary information about each lap/pass in test results
    ///     which are to be hooked into the existing collection of columns in the grid area.
    /// </summary>
    protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
    {
        get
        {
            // Six fixed result columns come first, and the columns added here are numbered after
            // them. With a temperature channel set, TemperatureMax gets column 7 and
            // TemperatureMin gets column 8. If speed quality checking is also on, SpeedQuality
            // gets column 9.
            var definedColumnsCount = 6 /*Lap_Number, MinSpeed, MaxSpeed, SpeedDuration, Distance, StartingCoast*/;

            var settings = (CoastDownWLTPSettings)MySetting;

            // Temperature columns are added only when a temperature channel is set and not empty.
            // The max and min columns are always added together.
            if (settings.TemperatureChannel != null && !settings.TemperatureChannel.IsEmpty)
            {
                yield return new TestConfigBasedColumnInfo(TemperatureMaxDynPropertyName,
                    ParameterUnitType.Regular,
                    new ResultColumnAttribute(++definedColumnsCount),
                    new ResourceMapper(typeof(Properties.Resources), TemperatureMaxDynPropertyName));

                yield return new TestConfigBasedColumnInfo(TemperatureMinDynPropertyName,
                    ParameterUnitType.Regular,
                    new ResultColumnAttribute(++definedColumnsCount),
                    new ResourceMapper(typeof(Properties.Resources), TemperatureMinDynPropertyName));
            }

            if (settings.SpeedQualityCheck)
            {
                yield return new TestConfigBasedColumnInfo(SpeedQualityGaugeKey,
                    ParameterUnitType.Regular,
                    new ResultColumnAttribute(++definedColumnsCount),
                    new ResourceMapper(typeof(Properties.Resources), SpeedQualityGaugeKey));
            }

            if (settings.PassConditions != null && settings.PassConditions.Any())
            {
                foreach (var passCondition in settings.PassConditions)
                {
                    yield return new TestConfigBasedColumnInfo(passCondition.Channel,
                        new ResultColumnAttribute(++definedColumnsCount),
                        eAggregateMode.Maximum,
                        false);

                    yield return new TestConfigBasedColumnInfo(passCondition.Channel,
                        new ResultColumnAttribute(++definedColumnsCount),
                        eAggregateMode.Minimum,
                        false);
                }
            }

            if (settings.GravitationalDragApplicable)
            {
                yield return new TestConfigBasedColumnInfo("Slope",
                    ParameterUnitType.Regular,
                    new ResultColumnAttribute(++definedColumnsCount),
                    new ResourceMapper(new List<ResourceMapper>{ new ResourceMapper(typeof(Properties.Resources), "Slope"),
                            new ResourceMapper(" (degrees)") }));
            }
        }
    }

    #endregion

    #region ViewModelBase overrides

    /// <summary>
    ///     Gets the description of the plug-in.
    /// </summary>
    public override string Description
    {
        get { return Properties.Resources.Description; }
    }

    /// <summary>
    ///     Gets the default position and size of the Channels on a gauge.
    /// </summary>
    /// <returns>
    ///     A Rectangle that specifies the Position and Size of the Gauge.
    /// </returns>
    public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
    {
        get
        {
            // The heading gauge is given a rectangle from (0.1, 0.2) to (0.5, 0.8), which is 0.4
            // wide and 0.6 high, and is tied to recording mode. The other two gauges are given
            // only a position.
            yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Heading), new Rect(new Point(0.1, 0.2), new Point(0.5, 0.8)), DashboardDataMode.DisplayValue);
            yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Latitude), new Point(0.6, 0.1));
            yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Point(0.6, 0.6));
        }
    }

    /// <summary>
    ///     Gets the plugin running order. Smaller number plugins are run first. This property is not applicable to log plugins as order
    ///     will be based on the log place holders assigned in <see cref="InteractionSchematic" /> view.
    /// </summary>
    /// <value>
    ///     The plug-in order.
    /// </value>
    public override int? PluginOrder
    {
        // Plug-ins with smaller numbers run first, so this one runs after any plug-in with order 0
        // or 1.
        get { return 2; }
    }

    /// <summary>
    ///     Indicates which tab (under Start Tab) the Plugin needs to be shown
    /// </summary>
    public override Category PluginCategory
    {
        get { return Category.CoastDown; }
    }

    /// <summary>
    ///     Gets the title of the plugin.
    /// </summary>
    public override string Title
    {
        get { return Properties.Resources.Title; }
    }

    /// <summary>
    ///     Gets the calibration types that are defined and used by your plugin.
    /// </summary>
    /// <returns>
    ///     Collection of types that are calibrations - which can be applied to a session read by plugin
    /// </returns>
    public override IEnumerable<Type> CalibrationTypes
    {
        get
        {
            // This wind speed and direction calibration is the only calibration type the plug-in
            // declares.
            yield return typeof(CoastdownWLTPWindSpeedAndDirectionCalibration);
        }
    }

    /// <summary>
    ///     Add the gauges specific to the plug-in
    /// </summary>
    protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
    {
        get
        {
            // Note the display name should match what is specified in ToString()
            yield return new CustomGaugeInfo(SpeedQualityGaugeKey, new ResourceMapper(typeof(Properties.Resources), SpeedQualityGaugeKey));
        }
    }

    /// <summary>
    ///     Gets plug-in specific command infos.
    /// </summary>
    /// <returns>List of additional commands that are specific to the plug-in (not common to all plug-ins)</returns>
    public override IEnumerable<PluginSpecificCommandInfo> PluginSpecificCommandInfos
    {
        get
        {
            // Both icons use WPF pack URIs that point to resources compiled into this assembly.
            // Renaming the assembly or the image files breaks them. The caption is used as both
            // the label and the tooltip.
            yield return new PluginSpecificCommandInfo(ConvergeCommandKey, Properties.Resources.ConvergeButtonCaption,
                "/Melmevo.VBOXTestSuite.CoastdownWLTPTest;component/Converge16.png",
                "/Melmevo.VBOXTestSuite.CoastdownWLTPTest;component/Converge32.png",
                Properties.Resources.ConvergeButtonCaption, ePluginCommandTab.Home);
        }
    }

    /// <summary>
    ///     Gets the plug-in specific ribbon group caption to be displayed on start tab
    /// </summary>
    /// <returns>Plug-in specific ribbon group caption (caption for the plugin specific commands group)</returns>
    public override string PluginSpecificRibbonGroupCaption
    {
        get
        {
            return Properties.Resources.PluginToolsRibbonGroupCaption;
        }
    }

    /// <summary>
    /// Gets channels that are computed by the plugin. These channels will be available to Univariate, Force and Statistics Graphs
    /// by default and no other changes required.
    /// </summary>
    protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
    {
        get
        {
            var setting = (CoastDownWLTPSettings)MySetting;
            if (setting.RequiresTrigger)
            {
                // The trigger on/off channel is exposed only when the settings require a trigger.
                yield return new PluginDefinedChannel(new MelmevoChannel(TriggerChannelUsedForTest, 0), null, true, false);
            }

            // The force channel is always computed, in newtons, whatever the settings are.
            yield return new PluginDefinedChannel(new MelmevoChannel(ForceChannelName, 0, "N"), null);
            if (setting.RelativeWindSpeedChannel != null)
            {
                // The calibrated channel is named after its source channel with "_Calibrated"
                // added, so "WindSpeed" becomes "WindSpeed_Calibrated". This reads Channel.Name,
                // so the selected channel must have a Channel set.
                yield return new PluginDefinedChannel(new MelmevoChannel(setting.RelativeWindSpeedChannel.Channel.Name + CalibratedChannelCustomPostFix, 0, "kmh"), null);
            }

            if (setting.RelativeWindDirectionChannel != null)
            {
                yield return new PluginDefinedChannel(new MelmevoChannel(setting.RelativeWindDirectionChannel.Channel.Name + CalibratedChannelCustomPostFix, 0, "Degree"), null);
            }

            // Head wind, cross wind and relative wind speed are offered only when both a relative
            // wind speed channel and a relative wind direction channel are set. Each needs both
            // inputs.
            if (setting.RelativeWindSpeedChannel != null && setting.RelativeWindDirectionChannel != null)
            {
                yield return new PluginDefinedChannel(new MelmevoChannel(HeadWindChannelName, 0, "kmh"), null);
                yield return new PluginDefinedChannel(new MelmevoChannel(CrossWindChannelName, 0, "kmh"), null);
                yield return new PluginDefinedChannel(new MelmevoChannel(RelativeWindSpeedChannelName, 0, "kmh"), null);
            }

            // Both heading deviation channels are always exposed in degrees: one against the test
            // heading and one against the first run.
            yield return new PluginDefinedChannel(new MelmevoChannel(DirectionDeviationChannelName, 0, "degrees"), null, true, false);
            yield return new PluginDefinedChannel(new MelmevoChannel(DirectionDeviationFromFirstRunChannelName, 0, "degrees"), null, true, false);
        }
    }

    /// <summary>
    /// Gets the target log rate.
    /// <c>null</c> if not to be influenced.
    /// </summary>
    protected override int? TargetLogRate
    {
        // The base target log rate is passed through unchanged. The coastdown-specific part is the
        // validation messages below.
        get { return base.TargetLogRate; }
    }

    /// <summary>
    /// In this derived view model for coastdown test we consider valid log rate at either the instance (both in online/offline modes) and/or
    /// at each run level for online mode.
    /// </summary>
    protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode
    {
        // The log rate is checked for the whole test instance and, for online data, for each run
        // according to the mode it was started in.
        get { return OnlineTestRunsCheckingMode.AllValid; }
    }

    /// <summary>
    /// Gets a value indicating whether the plug-in
    /// shows the calibrated channel with custom post fix, channel variable and display name.
    /// </summary>
    protected override bool HideAutoGeneratedCalibratedChannels
    {
        get
        {
            // Returning true hides the calibrated channels that are generated automatically. The
            // plug-in publishes its own "_Calibrated" wind channels in ChannelsComputedByPlugin
            // instead.
            return true;
        }
    }

    /// <summary>
    /// Gets the custom validation message to be shown if <see cref="TargetLogRate"/> is not achieved and test is initiated in online mode
    /// i.e., <see cref="SessionState.Acquiring"/> state.
    /// </summary>
    protected override string TargetLogRateCustomValidationMessageInOnlineMode
    {
        get { return Properties.Resources.TargetLogRateOnlineValidationMessage; }
    }

    /// <summary>
    /// Gets the custom validation message to be shown if <see cref="TargetLogRate"/> is not achieved and test is initiated in offline mode
    /// and a session is already present i.e., <see cref="SessionState.Replay"/>.
    /// </summary>
    protected override string TargetLogRateCustomValidationMessageInOfflineModeWhenSessionAlreadyExists
    {
        get
        {
            // Have a specific message for coastdown as it derives from multiple run test and already has the term "Run".
            if (this.SessionInfoList.All(c => c.Session is VboSession))
            {
                return Properties.Resources.TargetLogRateOfflineValidationMessageInPersistence;
            }
            else
            {
                return Properties.Resources.TargetLogRateOfflineValidationMessageInPersistenceNonVbo;
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance can show report.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can show report; otherwise, <c>false</c>.
    /// </value>
    public override bool CanShowReport
    {
        get
        {
            // A report can be shown only when a grid area is selected and it holds at least one
            // result. With no selection this gives false and does not throw.
            return this.SelectedGridArea != null && this.SelectedGridArea.Results.Count > 0;
        }
    }

    #endregion
}
