using System;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.CustomTest
{
    /// <summary>
    /// The Main Report Data.
    /// </summary>
    /// <remarks>
    /// Inherits from the <see cref="MultipleRunsReportDataBase{T1,T2,T3,T4}"/> class.
    /// </remarks>
    public class MainReportData : MultipleRunsReportDataBase<CustomTestSessionData, CustomTestSettings, CustomTestResult, CustomTestLineResult>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainReportData"/> class.
        /// </summary>
        /// <param name="header">
        /// The header.
        /// </param>
        /// <param name="testResult">
        /// The Test Result.
        /// </param>
        /// <param name="lineResult">
        /// The Line Result.
        /// </param>
        public MainReportData(ReportHeaderBase<CustomTestSessionData, CustomTestSettings> header, CustomTestResult testResult, CustomTestLineResult lineResult)
            : base(header, testResult, lineResult)
        {
        }

        /// <summary>
        /// Gets the Test Facility.
        /// </summary>
        public string TestFacility => Session.TestFacility;

        /// <summary>
        /// Gets the Test Track.
        /// </summary>
        public string TestTrack => Session.TestTrack;

        /// <summary>
        /// Gets the Test Date.
        /// </summary>
        public string TestDate => Session.TestDate.HasValue ? Session.TestDate.Value.ToString("dd/MM/yyyy") : string.Empty;

        /// <summary>
        /// Gets the Test Start Time.
        /// </summary>
        public string TestStartTime => Session.TestDate.HasValue ? Session.TestDate.Value.ToString("HH:mm") : string.Empty;

        /// <summary>
        /// Gets the Time Zone.
        /// </summary>
        public string TimeZone => Session.TimeZone;

        /// <summary>
        /// Gets the Weather.
        /// </summary>
        public string Weather => Session.Weather;

        /// <summary>
        /// Gets the Wind Speed.
        /// </summary>
        public string WindSpeed => Session.WindSpeed.HasValue ? $"{(SpeedKilometresPerHour)Session.WindSpeed} ({FormatOptions.Instance.Speed.Units.LocalisedString()})" : string.Empty;

        /// <summary>
        /// Gets the Temperature.
        /// </summary>
        public string Temperature => Session.Temperature.HasValue ? $"{(TemperatureDegreeC)Session.Temperature} ({FormatOptions.Instance.Temperature.Units.LocalisedString()})" : string.Empty;

        /// <summary>
        /// Gets the Comments.
        /// </summary>
        public string Comments => Session.Comments;

        /// <summary>
        /// Gets the Driver Name.
        /// </summary>
        public string DriverName => Session.DriverName;

        /// <summary>
        /// Gets the Vehicle Model.
        /// </summary>
        public string VehicleModel => Session.VehicleModel;

        /// <summary>
        /// Gets the Vehicle Number.
        /// </summary>
        public string VehicleNumber => Session.VehicleNumber;
    }
}
