/*
 * Describes a brake-stopping test plugin for the host test suite, and the row type used for its
 * per-line results. The view model answers base-class hooks: default dashboard gauges, an extra
 * derived channel, an optional calibration, a temperature gauge, and extra result columns. Most of
 * these hooks cast MySetting to J2909BrakeTestSettings and read it each time they are enumerated,
 * so what they yield follows the current settings. The line result class exposes base-class
 * timing, speed and distance values as ordered, localized result columns.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using BrakeTestResources = Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources;
using PluginResources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
  /// <summary>
  /// View model for the plugin.
  /// </summary>
  [DataContract]
  [PluginViewModel(ProductIdentifier = "BAK", GroupIdentifier = PluginGroups.BrakeTest)]
  public class J2909BrakeTestViewModel : BrakeTestBase<J2909TestResult, J2909LineResult>
  {
    /// <summary>
    /// Lower and upper brake temperature bounds in degrees Celsius, with 80 kept below 120.
    /// </summary>
    internal const double LowerTemperatureThresholdInDegreeC = 80.0;

    internal const double HigherTemperatureThresholdInDegreeC = 120.0;

    /// <summary>
    /// Key of the temperature gauge yielded by PluginSpecificCustomGauges, which pairs this key
    /// with its localized caption.
    /// </summary>
    internal const string TempGaugeKey = "TempCheck";

    internal const string LineAtPointTwoSecondsKey = "LineAtPointTwo";

    /// <summary>
    /// A time in seconds and a speed in km/h held as one optional pair, where null means no pair is
    /// stored.
    /// </summary>
    internal (double TimeInSecond, double SpeedInKmhr)? OldData
    {
      get; set;
    }

    internal IEnumerable<ReportDataBase> MainReportData
    {
      get; set;
    }

    internal List<J2909TestResult> ValidationStageResults
    {
      get; set;
    }

    public override int? PluginOrder => 4;
    public override string Title => BrakeTestResources.J2909BrakeTestTitle;

    public override string Description => BrakeTestResources.J2909BrakeTestDescription;

    public override Category PluginCategory => Category.BrakeTest | Category.BrakeTest;

    /// <inheritdoc/>
    protected override bool SaeStandardCorrectedDistance => true;

    /// <inheritdoc/>
    public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
    {
      get
      {
        // Both gauges sit at y 0.3, with speed at x 0.1 and longitudinal acceleration at x 0.6,
        // and each uses an empty name and a 0.0 value.
        yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Speed), new Point(0.1, 0.3), DashboardDataMode.DisplayValue);
        yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0.0, VBoxChannel.LongAccelerationG), new Point(0.6, 0.3), DashboardDataMode.DisplayValue);
      }
    }

    /// <inheritdoc/>
    protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
    {
      get
      {
        // The rate channel is offered only when settings exist, brake-trigger mode is off, and a
        // non-empty start channel is chosen. For example, a channel "Force" with units "N" yields
        // "Force_rate" in "N/s", and a channel with no units also falls back to "N/s".
        if (MySetting != null && !((J2909BrakeTestSettings)MySetting).IsBrakeTriggerChannel && ((J2909BrakeTestSettings)MySetting).StartOnChannelToUse != null && !((J2909BrakeTestSettings)MySetting).StartOnChannelToUse.IsEmpty)
        {
          yield return new PluginDefinedChannel(
            new MelmevoChannel(
              ((J2909BrakeTestSettings)MySetting).StartOnChannelToUse.ChannelName + "_rate",
              0.0,
              !string.IsNullOrEmpty(((J2909BrakeTestSettings)MySetting).StartOnChannelToUse.Units) ? ((J2909BrakeTestSettings)MySetting).StartOnChannelToUse.Units + "/s" : "N/s"));
        }
      }
    }

    /// <inheritdoc/>
    public override IEnumerable<System.Type> CalibrationTypes
    {
      get
      {
        // Yields the offset calibration only when settings exist and ZerosBrakeForceChannel is
        // set, and yields nothing otherwise.
        if (MySetting != null && ((J2909BrakeTestSettings)MySetting).ZerosBrakeForceChannel)
        {
          yield return typeof(ContinuousAccelOffsetAverageValueCalibration);
        }
      }
    }

    /// <inheritdoc/>
    protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
    {
      get
      {
        yield return new CustomGaugeInfo(TempGaugeKey, new ResourceMapper(typeof(BrakeTestResources), nameof(BrakeTestResources.TemperatureCheckGaugeCaption)));
      }
    }

    /// <inheritdoc/>
    protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
    {
      get
      {
        // New columns follow the highest existing sort order. For example, if that maximum is 6.0,
        // brake force gets 7.0, brake rate 8.0 and temperature 9.0. In brake-trigger mode the
        // first two columns are skipped, so temperature gets 7.0.
        var order = this.GridColumns.Max(c => c.OrderUsedToSort) + 1.0;
        if (!((J2909BrakeTestSettings)MySetting).IsBrakeTriggerChannel)
        {
          yield return new TestConfigBasedColumnInfo(J2909TestResult.BrakeForceAtColumnKey, ParameterUnitType.Regular, new ResultColumnAttribute(order, "N"), new ResourceMapper(typeof(BrakeTestResources), nameof(BrakeTestResources.BrakeForceAtPoint2sCaption)));
          order += 1.0;
          yield return new TestConfigBasedColumnInfo(J2909TestResult.BrakeRateColumnKey, ParameterUnitType.Regular, new ResultColumnAttribute(order), new ResourceMapper(typeof(BrakeTestResources), nameof(BrakeTestResources.BrakeRate)));
          order += 1.0;
        }

        // Because && binds tighter than ||, each wheel's channel is tested as its own
        // null-and-empty pair, and any one configured wheel is enough to add the temperature
        // column.
        if (((J2909BrakeTestSettings)MySetting).FLBrakeTempChannel != null && !((J2909BrakeTestSettings)MySetting).FLBrakeTempChannel.IsEmpty ||
            ((J2909BrakeTestSettings)MySetting).FRBrakeTempChannel != null && !((J2909BrakeTestSettings)MySetting).FRBrakeTempChannel.IsEmpty ||
            ((J2909BrakeTestSettings)MySetting).RLBrakeTempChannel != null && !((J2909BrakeTestSettings)MySetting).RLBrakeTempChannel.IsEmpty ||
            ((J2909BrakeTestSettings)MySetting).RRBrakeTempChannel != null && !((J2909BrakeTestSettings)MySetting).RRBrakeTempChannel.IsEmpty)
        {
          yield return new TestConfigBasedColumnInfo(nameof(J2909TestResult.Temperature), ParameterUnitType.Temperature, new ResultColumnAttribute(order), new ResourceMapper(typeof(BrakeTestResources), nameof(BrakeTestResources.Temperature)));
        }
      }
    }
  }

  /// <summary>
  /// Each property uses new to hide a base member of the same name and attach a caption and column
  /// order to it. Orders 1 to 6 put the values at the line first, followed by the nullable
  /// differences between lines.
  /// </summary>
  public class J2909LineResult : TestRunLineResultBase
  {
    [LocalizableDescription(nameof(PluginResources.Time), typeof(PluginResources))]
    [ResultColumn(1.0)]
    public new TimeAlwaysInSeconds Time => TimeAtLine;

    [LocalizableDescription(nameof(PluginResources.Speed), typeof(PluginResources))]
    [ResultColumn(2.0)]
    public new SpeedKilometresPerHour Speed => SpeedAtLine;

    [LocalizableDescription(nameof(PluginResources.Distance), typeof(PluginResources))]
    [ResultColumn(3.0)]
    public new DistanceMetres Distance => DistanceAtLine;

    [LocalizableDescription(nameof(PluginResources.TimeBetweenLines), typeof(PluginResources))]
    [ResultColumn(4.0)]
    public new TimeAlwaysInSeconds? TimeBetweenLines => TimeDelta;

    [LocalizableDescription(nameof(PluginResources.SpeedBetweenLines), typeof(PluginResources))]
    [ResultColumn(5.0)]
    public new SpeedKilometresPerHour? SpeedBetweenLines => SpeedDelta;

    [LocalizableDescription(nameof(PluginResources.DistanceBetweenLines), typeof(PluginResources))]
    [ResultColumn(6.0)]
    public new DistanceMetres? DistanceBetweenLines => DistanceDelta;
  }
}
