/*
 * Defines a lateral aquaplane test plugin made up of a condition class, a view model, report row
 * types, a report header and three view classes that only load their markup. The condition class
 * builds its start, end and reset conditions from gate settings looked up by key. The view model
 * declares default gauges, graph axes, report data types, validation result columns named from the
 * configured pre-entry tolerance conditions, and two channels computed by the plugin. Both report
 * row types read session details, peak lateral acceleration and colours through a shared
 * LatAquaplaneReportHeader by session key. Numeric test values are converted once in the
 * constructors, while session text is read and formatted on every property access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.DataSource.Channel;
using Melmevo.Maths;
using Melmevo.SessionManager.Reports.ReportData;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.Utilities.SampleFilters;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Channels = Melmevo.DataSource.Channel.Channels;
using Point = System.Windows.Point;

namespace Melmevo.VBOXTestSuite.LateralAquaplaneTest
{
    /// <summary>
    /// Start and reset both come from the "StartOfTest" gate and the end from the "StartOfBath"
    /// gate, while pre-start and pre-end are always null. Samples in the test region are validated
    /// with the base class's pre-entry setup condition.
    /// </summary>
    public class LateralAquaplanePreValidationCondition : TestConditionBase<LatAquaplaneSettings, LatAquaplaneSessionData>
    {
        public LateralAquaplanePreValidationCondition(LatAquaplaneSettings settings, LatAquaplaneSessionData sessionData) : base(settings, sessionData)
        {
        }

        protected override Condition StartCondition
        {
            get
            {
                // FirstOrDefault means that, if several gates share this key, only the first is
                // used; with no matching gate the property is null.
                var gateSetting = MySettings.Gates.FirstOrDefault(c => c.Key == "StartOfTest");
                if (gateSetting == null)
                {
                    return null;
                }

                // The single split condition is wrapped in an OrCondition so that it fits the
                // Condition type; with one member, the OR gives exactly that member's result.
                return new OrCondition(new Collection<IEvaluatesToBoolean>() { gateSetting.SplitCondition });
            }
        }

        protected override Condition EndCondition
        {
            get
            {
                var gateSetting = MySettings.Gates.FirstOrDefault(c => c.Key == "StartOfBath");
                if (gateSetting == null)
                {
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean>() { gateSetting.SplitCondition });
            }
        }

        protected override Condition PreEndCondition
        {
            get { return null; }
        }

        protected override Condition PreStartCondition
        {
            get
            {
                return null;
            }
        }

        protected override Condition ResetCondition
        {
            get
            {
                // This is the same gate and construction as StartCondition, so both evaluate
                // identically on every sample.
                var gateSetting = MySettings.Gates.FirstOrDefault(c => c.Key == "StartOfTest");
                if (gateSetting == null)
                {
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean>() { gateSetting.SplitCondition });
            }
        }

        protected override Condition TestRegionSamplesValidationCondition
        {
            get { return this.PreEntryTestRegionValidationConditionForSetup; }
        }

        protected override Condition TestEndSampleValidationCondition
        {
            get { return null; }
        }

        protected override bool SupplementaryTestCondition
        {
            // A constant true, so this adds no further restriction to the test.
            get { return true; }
        }
    }

    [PluginView(ProductIdentifier = "BAI")]
    public partial class LateralAquaplaneTest : UserControl
    {
        public LateralAquaplaneTest()
        {
            InitializeComponent();
        }
    }

    [DataContract,
    PluginViewModel(ProductIdentifier = "BAI")]
    public class LateralAquaplaneViewModel : MultipleRunsTestViewModel<LatAquaplaneTestResult, LatAquaplaneLineResult>
    {
        /// <summary>
        /// These two prefixes build the names of the per-condition validation columns in
        /// TestConfigBasedDynamicColumnsInTestResults; standard channels are suffixed with their
        /// numeric id and additional channels with their name.
        /// </summary>
        internal const string StandardChannelValidationColPrefix = "ValidationStandard_";
        internal const string AdditionalChannelValidationColPrefix = "ValidationAdditional_";
        /// <summary>
        /// These names identify the two channels declared in ChannelsComputedByPlugin, both in "g";
        /// the smoothed one is also offered as a default graph axis.
        /// </summary>
        internal const string LatAccAbsoluteChannelName = "LatAcc_Absolute";
        internal const string LatAccSmoothedChannelName = "LatAcc_Smoothed";
        private const string LatAccSmoothedChannelDescription = "Lateral Acceleration";
        
        internal Dictionary<string, double> SessionLatPeaks { get; set; }
        internal WindowsmoothFilter SmoothFilter { get; set; }
        internal LatAquaplaneTestResult LastReceivedValidationTestResult { get; set; }

        public override string Description
        {
            get { return Properties.Resources.Description; }
        }

        public override PluginViewModelBase.Category PluginCategory
        {
            get { return PluginViewModelBase.Category.Tyre; }
        }

        public override string Title
        {
            get { return Properties.Resources.Title; }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Two default gauges share the same vertical position, with speed on the left and
                // corrected lateral acceleration on the right.
                yield return new DefaultGaugeLayout(new MelmevoChannel(String.Empty, 0, Channels.Speed), new Point(0.1, 0.3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(String.Empty, 0, Channels.LatAcc_Corr), new Point(0.6, 0.3), DashboardDataMode.DisplayValue);
            }
        }

        protected override bool IncludePassConditionChannelsAutomaticallyToTestResult
        {
            get { return true; }
        }

        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                yield return new DefaultYAxisChannel(new MelmevoChannel(String.Empty, 0, Channels.LatAcc_Corr));
                // The second default axis refers to the plugin-computed smoothed channel by its
                // name with standard channel 0, matching its declaration in
                // ChannelsComputedByPlugin.
                yield return new DefaultYAxisChannel(new MelmevoChannel(LatAccSmoothedChannelName, 0, "g"));
            }
        }

        protected override bool ReportOnAllSessions
        {
            get { return true; }
        }

        protected override IEnumerable<Type> ReportDatabaseTypes
        {
            get
            {
                yield return typeof(EntrySpeedVsLatAccReportData);
                yield return typeof(LatAquaplaneReportData);
            }
        }

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // With no configured tolerance conditions, the sequence yields no extra columns.
                if (MySetting.PreEntryToleranceConditions != null)
                {
                    // The column order starts at 0.01 and grows by 0.01 per condition, so three
                    // conditions get roughly 0.01, 0.02 and 0.03 and keep their configured order.
                    var order = 0.01;
                    foreach (PassCondition cond in MySetting.PreEntryToleranceConditions)
                    {
                        // The caption comes from cond.Channel, while the column name below comes
                        // from cond.ChannelToValidate, so the two can refer to different channels.
                        ResourceMapper resourceMapper = new ResourceMapper(typeof(Properties.Resources), "PreTestColumnName", cond.Channel.CaptionWithoutUnits);
                        // StandardChannel 0 marks an additional channel, identified by its name: a
                        // channel named "X" gives "ValidationAdditional_X". Any other value gives
                        // "ValidationStandard_" plus that value's ToString text.
                        string columnName = (cond.ChannelToValidate.StandardChannel == 0) ? AdditionalChannelValidationColPrefix + cond.ChannelToValidate.ChannelName : StandardChannelValidationColPrefix + cond.ChannelToValidate.StandardChannel.ToString();
                        yield return (new TestConfigBasedColumnInfo(columnName, cond.Channel.UnitType, new ResultColumnAttribute(order), resourceMapper, false));
                        order += 0.01;
                    }
                }
            }
        }

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // Only the smoothed channel gets a description resource; the absolute channel is
                // declared without one.
                yield return new PluginDefinedChannel(new MelmevoChannel(LatAccSmoothedChannelName, 0, "g"), new ResourceMapper(LatAccSmoothedChannelDescription));
                yield return new PluginDefinedChannel(new MelmevoChannel(LatAccAbsoluteChannelName, 0, "g"));
            }
        }
    }

    /// <summary>
    /// One report row per test result. EntrySpeed and LatAccMin are set once in the constructor,
    /// while every session property is fetched again through the header on each read.
    /// </summary>
    public class LatAquaplaneReportData : MultipleRunsReportDataBase
    {
        public double EntrySpeed { get; set; }
        public double LatAccMin { get; set; }

        public double LatAccPeak
        {
            get
            {
                // The header indexes a dictionary, so a SessionKey missing from the peaks
                // dictionary throws KeyNotFoundException.
                return this.header.GetLatAccPeak(this.SessionKey);
            }
        }

        public string VehicleModel
        {
            get { return this.header.GetSessiondata(this.SessionKey).VehicleModel; }
        }

        public string VehicleNumber
        {
            get { return this.header.GetSessiondata(this.SessionKey).VehicleNumber; }
        }

        public string DriverName
        {
            get { return this.header.GetSessiondata(this.SessionKey).DriverName; }
        }

        public string TestDate
        {
            get
            {
                // A missing date becomes an empty string, which IsSection1Hidden then treats as an
                // absent field.
                if (this.header.GetSessiondata(this.SessionKey).TestDate == null)
                {
                    return string.Empty;
                }
                else
                {
                    // In a .NET custom format, "/" is replaced by the current culture's date
                    // separator, so the separator shown can differ from a slash.
                    return this.header.GetSessiondata(this.SessionKey).TestDate.Value.ToString("dd/MM/yyyy");
                }
            }
        }

        public string TestTrack
        {
            get { return this.header.GetSessiondata(this.SessionKey).TestTrack; }
        }

        public string TestFacility
        {
            get { return this.header.GetSessiondata(this.SessionKey).TestFacility; }
        }

        public string Comments
        {
            get { return this.header.GetSessiondata(this.SessionKey).Comments; }
        }

        public string Weather
        {
            get { return this.header.GetSessiondata(this.SessionKey).Weather; }
        }

        public string TrackTemperature
        {
            // The raw value is cast to TemperatureDegreeC before formatting, and the localised
            // unit label from the global format options is appended after a space. Because of that
            // suffix, the string is never empty.
            get { return ((TemperatureDegreeC)this.header.GetSessiondata(this.SessionKey).TrackTemperature).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString(false); }
        }

        public string Temperature
        {
            get { return ((TemperatureDegreeC)this.header.GetSessiondata(this.SessionKey).Temperature).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString(false); }
        }

        public string WindSpeed
        {
            get { return ((SpeedKilometresPerHour)this.header.GetSessiondata(this.SessionKey).WindSpeed).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString(false); }
        }

        public string Humidity
        {
            // Humidity is printed as a plain number followed by "%", with no unit conversion or
            // localised label.
            get { return this.header.GetSessiondata(this.SessionKey).Humidity.ToString() + "%"; }
        }

        public string Caption_EntrySpeedColumn
        {
            // TestResult is cast to LatAquaplaneTestResult, so any other result type throws
            // InvalidCastException here.
            get { return ((LatAquaplaneTestResult)this.TestResult).GetColumnCaptionWithUnit("EntrySpeed"); }
        }

        public string Caption_LatAccMinColumn
        {
            get { return ((LatAquaplaneTestResult)this.TestResult).GetColumnCaptionWithUnit("LatAccMin"); }
        }

        public string FrontWheelDimensions
        {
            get { return this.header.GetSessiondata(this.SessionKey).FrontWheelDimensions; }
        }

        public string RearWheelDimensions
        {
            get { return this.header.GetSessiondata(this.SessionKey).RearWheelDimensions; }
        }

        public string FrontTyreMake
        {
            get { return this.header.GetSessiondata(this.SessionKey).FrontTyreMake; }
        }

        public string FrontTyreModel
        {
            get { return this.header.GetSessiondata(this.SessionKey).FrontTyreModel; }
        }

        public string FrontTyreDimensions
        {
            get { return this.header.GetSessiondata(this.SessionKey).FrontTyreDimensions; }
        }

        public string FrontTyrePressure
        {
            // Tyre pressures are cast to PressurePsi for formatting, but unlike the temperature
            // and wind strings no unit label is appended.
            get { return ((PressurePsi)this.header.GetSessiondata(this.SessionKey).FrontTyrePressure).ToString(); }
        }

        public string RearTyreMake
        {
            get { return this.header.GetSessiondata(this.SessionKey).RearTyreMake; }
        }

        public string RearTyreModel
        {
            get { return this.header.GetSessiondata(this.SessionKey).RearTyreModel; }
        }

        public string RearTyreDimensions
        {
            get { return this.header.GetSessiondata(this.SessionKey).RearTyreDimensions; }
        }

        public string RearTyrePressure
        {
            get { return ((PressurePsi)this.header.GetSessiondata(this.SessionKey).RearTyrePressure).ToString(); }
        }

        public bool IsSection1Hidden
        {
            get
            {
                // Section 1 is hidden only when all seven text fields, including the formatted
                // date, are null or empty.
                return (string.IsNullOrEmpty(this.VehicleModel) && string.IsNullOrEmpty(this.VehicleNumber) &&
                    string.IsNullOrEmpty(this.DriverName) && string.IsNullOrEmpty(this.TestTrack) &&
                    string.IsNullOrEmpty(this.TestFacility) && string.IsNullOrEmpty(this.Comments) && string.IsNullOrEmpty(this.TestDate));
            }
        }

        public bool IsSection2Hidden
        {
            // This checks the raw numeric fields against 0 rather than the formatted strings,
            // because those always contain the unit text and are never empty. A real reading of
            // exactly 0 counts as absent, so weather text that is empty with all four numbers at 0
            // hides the section.
            get { return (string.IsNullOrEmpty(this.Weather) && this.header.GetSessiondata(this.SessionKey).Temperature == 0
                         && this.header.GetSessiondata(this.SessionKey).TrackTemperature == 0 && this.header.GetSessiondata(this.SessionKey).Humidity == 0
                         && this.header.GetSessiondata(this.SessionKey).WindSpeed == 0); }
        }

        public bool IsSection3Hidden
        {
            get
            {
                // Section 3 is hidden when all eight text fields are empty and both raw tyre
                // pressures are exactly 0.
                return ( string.IsNullOrEmpty(this.FrontWheelDimensions) 
                    && string.IsNullOrEmpty(this.RearWheelDimensions)
                    && string.IsNullOrEmpty(this.FrontTyreMake)
                    && string.IsNullOrEmpty(this.FrontTyreModel)
                    && string.IsNullOrEmpty(this.RearTyreMake)
                    && string.IsNullOrEmpty(this.RearTyreModel)
                    && string.IsNullOrEmpty(this.FrontTyreDimensions)
                    && string.IsNullOrEmpty(this.RearTyreDimensions)
                    && this.header.GetSessiondata(this.SessionKey).FrontTyrePressure == 0
                    && this.header.GetSessiondata(this.SessionKey).RearTyrePressure == 0);
            }
        }

        private LatAquaplaneReportHeader header;

        /// <summary>
        /// Time, Distance, EntrySpeed and LatAccMin are nullable on the test result; each null
        /// value leaves its field at the default instead of being converted.
        /// </summary>
        public LatAquaplaneReportData(LatAquaplaneReportHeader header, LatAquaplaneTestResult test, LatAquaplaneLineResult line) : base(header, test, line)
        {
            this.header = header;

            // If the test is null, only the header is stored and every numeric field keeps its
            // default.
            if (test != null)
            {
                if (test.Time != null)
                {
                    this.testTime = (double)test.Time;
                }

                if (test.Distance != null)
                {
                    this.distance = (double)test.Distance;
                }

                if (test.EntrySpeed != null)
                {
                    this.EntrySpeed = (double)MultipleRunsReportDataBase.speedConverter.Convert(Convert.ToDouble((double)test.EntrySpeed), null, null, null);
                }

                if (test.LatAccMin != null)
                {
                    this.LatAccMin = (double)MultipleRunsReportDataBase.accelConverter.Convert(Convert.ToDouble((double)test.LatAccMin), null, null, null);
                }
            }
        }
    }

    /// <summary>
    /// Holds per-session dictionaries shared by all report rows, plus the view model, whose
    /// SessionInfoList supplies the session colours.
    /// </summary>
    public class LatAquaplaneReportHeader : ReportHeaderBase
    {
        private Dictionary<string, LatAquaplaneSessionData> sessiondata;
        private Dictionary<string, double> sessionLateralAccelerationPeaks;
        private LateralAquaplaneViewModel parent;

        public LatAquaplaneReportHeader(LateralAquaplaneViewModel parent, Dictionary<string, LatAquaplaneSessionData> sessiondata, Dictionary<string, double> sessionLateralAccelerationPeaks, Func<string> title) : base(title)
        {
            this.parent = parent;
            this.sessiondata = sessiondata;
            this.sessionLateralAccelerationPeaks = sessionLateralAccelerationPeaks;
        }

        public double GetLatAccPeak(string sessionName)
        {
            // Indexing the dictionary throws KeyNotFoundException when sessionName has no stored
            // peak.
            return this.sessionLateralAccelerationPeaks[sessionName];
        }

        public LatAquaplaneSessionData GetSessiondata(string sessionName)
        {
            return this.sessiondata[sessionName];
        }

        public string GetColour(string sessionName)
        {
            // sessionName must match a SessionKey in the parent's SessionInfoList, because the
            // first match's Colour is read directly.
            return parent.SessionInfoList.FirstOrDefault(c => c.SessionKey == sessionName).Colour.ToString();
        }

        public string GetTranslucentColour(string sessionName)
        {
            var colour = this.parent.SessionInfoList.FirstOrDefault(c => c.SessionKey == sessionName);
            // Builds an "#AARRGGBB" string with alpha fixed at 10 (hex "0A") and each channel as
            // two uppercase hex digits, padded with a leading zero. For example, R=255, G=5, B=128
            // gives "#0AFF0580", a mostly transparent version of the session colour.
            return "#" + ((byte)10).ToString("X").PadLeft(2, '0') + colour.Colour.R.ToString("X").PadLeft(2, '0') + colour.Colour.G.ToString("X").PadLeft(2, '0') + colour.Colour.B.ToString("X").PadLeft(2, '0');
        }
    }

    /// <summary>
    /// Interaction logic for SessionData.xaml
    /// </summary>
    public partial class SessionData : UserControl
    {
        public SessionData()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        public Setting()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// One chart point relating a run's entry speed to lateral acceleration, together with the
    /// session's area and speed figures. The base class receives null, and colours are resolved
    /// through the header by session name.
    /// </summary>
    public class EntrySpeedVsLatAccReportData : ReportDataBase
    {
        private double entrySpeed;
        private double latAcc;
        private double actualLatAcc;
        private double peakLatAcc;
        private double? area;
        private double? vaMax;
        private double? vaHalf;
        private double areaStartSpeed;
        private double areaEndSpeed;
        private string session;
        private string sessionName;
        private LatAquaplaneReportHeader header;

        public EntrySpeedVsLatAccReportData(LatAquaplaneReportHeader header, string sessionName, string sessionTitle, double entrySpeed, double latAcc, double actualLatAcc, double peakLatAcc, double area, double vaMax, double vaHalf, double areaStartSpeed, double areaEndSpeed) : base(null)
        {
            this.header = header;
            this.sessionName = sessionName;
            this.session = sessionTitle;
            this.entrySpeed = entrySpeed;
            this.actualLatAcc = actualLatAcc;
            this.latAcc = latAcc;
            this.peakLatAcc = peakLatAcc;

            // NaN inputs for area, vaMax and vaHalf are stored as null, so the report sees the
            // value as absent rather than NaN.
            this.area = double.IsNaN(area) ? null : (double?)area;
            this.vaMax = double.IsNaN(vaMax) ? null : (double?)vaMax;
            this.vaHalf = double.IsNaN(vaHalf) ? null : (double?)vaHalf;

            this.areaStartSpeed = areaStartSpeed;
            this.areaEndSpeed = areaEndSpeed;
        }

        public string Session
        {
            get { return this.session; }
        }

        public double EntrySpeed
        {
            get { return this.entrySpeed; }
        }

        public double ActualLatAcc
        {
            get { return this.actualLatAcc; }
        }

        public double AreaLatAcc
        {
            // The range check is inclusive at both ends: with limits 70 and 90, an entry speed of
            // 80 or 90 returns latAcc, and 95 returns NaN, which leaves the point out of the area
            // series.
            get { return (this.entrySpeed >= this.areaStartSpeed && this.entrySpeed <= this.areaEndSpeed) ? this.latAcc : double.NaN; }
        }

        public double LatAcc
        {
            get { return this.latAcc; }
        }

        public double PeakLatAcc
        {
            get { return this.peakLatAcc; }
        }

        public double? Area
        {
            get { return this.area; }
        }

        public double? VaMax
        {
            get { return this.vaMax; }
        }

        public double? VaHalf
        {
            get { return this.vaHalf; }
        }

        public double AreaStartSpeed
        {
            get { return this.areaStartSpeed; }
        }

        public string AreaUnderCurveCaption
        {
            // The resource format gets two arguments: the start and end speeds, each cast to
            // SpeedKilometresPerHour and followed by the localised speed unit label.
            get { return string.Format(Properties.Resources.AreaCaptionInReport, (SpeedKilometresPerHour)this.areaStartSpeed + " "
                                                                          + FormatOptions.Instance.Speed.Units.LocalisedString(false),
                                                                          (SpeedKilometresPerHour)this.areaEndSpeed + " "
                                                                          +FormatOptions.Instance.Speed.Units.LocalisedString(false)); }
        }

        public string Caption_EntrySpeed
        {
            get { return Properties.Resources.EntrySpeed; }
        }

        public string Caption_PeakLatAcc
        {
            get { return Properties.Resources.PeakLatAcc; }
        }

        public string Caption_EntrySpeedAtPeakLatAcc
        {
            get { return Properties.Resources.EntrySpeedATPeakLatAcc; }
        }

        public string Caption_LowestEntrySpeedHalfPeakLatAcc
        {
            get { return Properties.Resources.LowestEntrySpeedHalfPeakLatAcc; }
        }

        /// <summary>
        /// This is the upper limit used by AreaLatAcc, paired with AreaStartSpeed.
        /// </summary>
        public double AreaEndApeed
        {
            get { return this.areaEndSpeed; }
        }

        public string Colour
        {
            // The lookup uses sessionName, not the title held in Session, so the name must match a
            // SessionKey in the view model's session list.
            get { return this.header.GetColour(sessionName); }
        }

        public string TranslucentColor
        {
            get { return this.header.GetTranslucentColour(sessionName); }
        }
    }
}
