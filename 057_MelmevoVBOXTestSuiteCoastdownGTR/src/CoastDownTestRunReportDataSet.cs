/*
 * Turns one test run's session details into display strings and visibility flags for a report.
 * Each property reads from the session held by the base class. A nullable measurement is wrapped
 * in its unit type and followed by the localised unit name from FormatOptions, or is shown as "--"
 * when it has no value. The three section flags let the report hide a block when every field in
 * that block is empty.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    public class CoastDownTestRunReportDataSet : MultipleRunsReportDataBase<CoastdownGTR15SessionData, CoastdownGTR15Settings, CoastdownGTR15TestResult, CoastdownGTR15LineResult>
    {
        /// <summary>
        /// Placeholder for a missing measurement. Because it is not empty, the section flags test
        /// the raw nullable session values and not the formatted strings.
        /// </summary>
        private const string NoValue = "--";

        public CoastDownTestRunReportDataSet(ReportHeaderBase<CoastdownGTR15SessionData, CoastdownGTR15Settings> header, CoastdownGTR15TestResult testResult, CoastdownGTR15LineResult lineResult)
            : base(header, testResult, lineResult)
        {
        }

        /// <summary>
        /// Uses the test result's caption for the TestStartTime column, with its unit.
        /// </summary>
        public string Caption_StartTimeColumn => TestResult.GetColumnCaptionWithUnit("TestStartTime");

        /// <summary>
        /// Joins the base plugin's end-time text with this plugin's reference text, which is placed
        /// in parentheses.
        /// </summary>
        public string Caption_EndTimeColumn =>
            PluginBase.Properties.Resources.EndTime + " (" + Properties.Resources.ReferenceInColumnName + ")";

        public string Caption_RunUse => Properties.Resources.RunUse;

        public string Caption_Accuracy => Properties.Resources.Accuracy;

        public string Caption_MassAtStart => Properties.Resources.MassAtStart;

        public string Caption_MassAtEnd => Properties.Resources.MassAtEnd;

        /// <summary>
        /// Plain settable strings that are not read from the session. They stay null until
        /// something assigns them.
        /// </summary>
        public string TestStartTime { get; set; }

        public string TestEndTime { get; set; }

        /// <summary>
        /// Empty when the session has no date. In a .NET custom format, the '/' is replaced by the
        /// current culture's date separator.
        /// </summary>
        public string TestDate => Session.TestDate.HasValue ? Session.TestDate.Value.ToString("dd/MM/yyyy") : string.Empty;

        public string TimeZone => Session.TimeZone;

        /// <summary>
        /// True when the offset is missing or exactly zero. An offset of 3600 seconds gives false.
        /// </summary>
        public bool IsUtcTimeZone => !Session.TimeZoneOffSetInSeconds.HasValue || Session.TimeZoneOffSetInSeconds.Value == 0;

        public string TestTrack => Session.TestTrack;

        public string TestFacility => Session.TestFacility;

        public string Comments => Session.Comments;

        public string VehicleModel => Session.VehicleModel;

        public string DriverName => Session.DriverName;

        /// <summary>
        /// The unit label comes from the current FormatOptions mass setting each time the property
        /// is read, so it follows later changes to that setting.
        /// </summary>
        public string VehicleMassAtStart => Session.VehicleMassAtStart.HasValue
            ? ((MassKilogram)Session.VehicleMassAtStart.Value).ToString() + " " + FormatOptions.Instance.Mass.Units.LocalisedString()
            : NoValue;

        public string VehicleMassAtEnd => Session.VehicleMassAtEnd.HasValue
            ? ((MassKilogram)Session.VehicleMassAtEnd.Value).ToString() + " " + FormatOptions.Instance.Mass.Units.LocalisedString()
            : NoValue;

        public string CMmin => Session.CMmin.HasValue
            ? ((MassKilogram)Session.CMmin.Value).ToString() + " " + FormatOptions.Instance.Mass.Units.LocalisedString()
            : NoValue;

        public string AtmosphericPressure => Session.AtmosphericPressure.HasValue
            ? ((PressurePsi)Session.AtmosphericPressure.Value).ToString() + " " + FormatOptions.Instance.Pressure.Units.LocalisedString()
            : NoValue;

        public string Temperature => Session.Temperature.HasValue
            ? ((TemperatureDegreeC)Session.Temperature.Value).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString()
            : NoValue;

        public string Weather => Session.Weather;

        public string WindSpeed => Session.WindSpeed.HasValue
            ? ((SpeedKilometresPerHour)Session.WindSpeed.Value).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString()
            : NoValue;

        public string FrontTyreIDNumber => Session.FrontTyreIDNumber;

        public string FrontTyreSize => Session.FrontTyreSize;

        public string FrontTyreManufacturer => Session.FrontTyreManufacturer;

        public string FrontTyreName => Session.FrontTyreName;

        public string FrontTyrePressure => Session.FrontTyrePressure.HasValue
            ? ((PressurePsi)Session.FrontTyrePressure.Value).ToString() + " " + FormatOptions.Instance.Pressure.Units.LocalisedString()
            : NoValue;

        public string BackTyreIDNumber => Session.BackTyreIDNumber;

        public string BackTyreSize => Session.BackTyreSize;

        public string BackTyreManufacturer => Session.BackTyreManufacturer;

        public string BackTyreName => Session.BackTyreName;

        public string BackTyrePressure => Session.BackTyrePressure.HasValue
            ? ((PressurePsi)Session.BackTyrePressure.Value).ToString() + " " + FormatOptions.Instance.Pressure.Units.LocalisedString()
            : NoValue;

        /// <summary>
        /// Hidden only when all six fields are null or empty. TestDate is empty exactly when the
        /// session has no date, so a date on its own keeps the section visible.
        /// </summary>
        public bool IsSection1Hidden =>
            string.IsNullOrEmpty(VehicleModel) && string.IsNullOrEmpty(DriverName) && string.IsNullOrEmpty(TestTrack) &&
            string.IsNullOrEmpty(TestFacility) && string.IsNullOrEmpty(Comments) && string.IsNullOrEmpty(TestDate);

        /// <summary>
        /// Checks the raw nullable values, because the formatted Temperature, AtmosphericPressure
        /// and WindSpeed strings become "--" and are never empty.
        /// </summary>
        public bool IsSection2Hidden =>
            string.IsNullOrEmpty(Weather) && !Session.Temperature.HasValue &&
            !Session.AtmosphericPressure.HasValue && !Session.WindSpeed.HasValue;

        /// <summary>
        /// Covers both axles. One filled field on either the front or the back tyre keeps the
        /// section visible.
        /// </summary>
        public bool IsSection3Hidden =>
            string.IsNullOrEmpty(FrontTyreName) && string.IsNullOrEmpty(FrontTyreManufacturer) &&
            !Session.FrontTyrePressure.HasValue && string.IsNullOrEmpty(FrontTyreSize) && string.IsNullOrEmpty(FrontTyreIDNumber) &&
            string.IsNullOrEmpty(BackTyreName) && string.IsNullOrEmpty(BackTyreManufacturer) &&
            !Session.BackTyrePressure.HasValue && string.IsNullOrEmpty(BackTyreSize) && string.IsNullOrEmpty(BackTyreIDNumber);
    }
}
