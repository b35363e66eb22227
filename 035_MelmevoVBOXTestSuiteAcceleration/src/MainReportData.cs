/*
 * Turns one acceleration session into read-only strings for the report, passing the header, test
 * result and line result to the base class and reading every value from Session. A missing date,
 * wind speed or temperature becomes an empty string, not null.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    public class MainReportData : MultipleRunsReportDataBase<AccelTestSessionData, AccelSettings, AccelTestResult, AccelLineTestResult>
    {
        #region Public Fields

        public MainReportData(Melmevo.VBOXTestSuite.PluginBase.ReportHeaderBase<AccelTestSessionData, AccelSettings> header, AccelTestResult test,
            AccelLineTestResult line)
            : base(header, test, line)
        {
        }
        #endregion Public Fields

        #region Session Properties

        public string TestFacility => Session.TestFacility;

        public string TestTrack => Session.TestTrack;

        #endregion Session Properties

        #region Test Date time

        /// <summary>
        /// Date and start time both come from the same TestDate, formatted as day/month/four-digit
        /// year and as 24-hour hours:minutes; with no date, both are empty.
        /// </summary>
        public string TestDate => Session.TestDate.HasValue ? Session.TestDate.Value.ToString("dd/MM/yyyy") : string.Empty;

        public string TestStartTime => Session.TestDate.HasValue ? Session.TestDate.Value.ToString("HH:mm") : string.Empty;

        public string TimeZone => Session.TimeZone;

        #endregion Test Date time

        #region Test Weather

        public string Weather => Session.Weather;

        /// <summary>
        /// The stored double is cast to SpeedKilometresPerHour, and its text is followed by the
        /// current speed unit label from FormatOptions.Instance in brackets.
        /// </summary>
        public string WindSpeed => !Session.WindSpeed.HasValue ? string.Empty :
            ((SpeedKilometresPerHour)Session.WindSpeed.Value).ToString() + " (" + FormatOptions.Instance.Speed.Units.LocalisedString() + ")";

        /// <summary>
        /// Temperature follows the same pattern, using TemperatureDegreeC and the temperature unit
        /// label.
        /// </summary>
        public string Temperature => !Session.Temperature.HasValue ? string.Empty :
            ((TemperatureDegreeC)Session.Temperature.Value).ToString() + " (" + FormatOptions.Instance.Temperature.Units.LocalisedString() + ")";

        #endregion Test Weather

        #region Vehicle

        public string Comments => Session.Comments;

        public string DriverName => Session.DriverName;

        public string VehicleModel => Session.VehicleModel;

        public string VehicleNumber => Session.VehicleNumber;

        #endregion Vehicle
    }
}
