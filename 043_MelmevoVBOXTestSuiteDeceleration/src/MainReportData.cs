/*
 * Flattens one deceleration run's session details into strings for the report: session text,
 * formatted date and start time, and weather values with their unit names. It wraps the report
 * header, one run result and one line result passed to the base, and reads every value from the
 * base's Session. Missing dates and missing numeric values become empty strings so that report
 * fields never receive null from them, although text fields are returned as stored and may be
 * null.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    public class MainReportData : MultipleRunsReportDataBase<DecelTestSessionData, DecelSettings, DecelTestResult, DecelLineTestResult>
    {
        #region Constructors
        public MainReportData(ReportHeaderBase<DecelTestSessionData, DecelSettings> header, DecelTestResult test, DecelLineTestResult line) : base(header, test, line)
        {
        }
        #endregion Constructors

        #region Public Properties

        public string TestFacility
        {
            get
            {
                return this.Session.TestFacility;
            }
        }

        public string TestTrack
        {
            get
            {
                return this.Session.TestTrack;
            }
        }

        public string TestDate
        {
            get
            {
                // The custom "dd/MM/yyyy" pattern gives a two-digit day and month with a
                // four-digit year. In .NET the "/" in a custom pattern is replaced by the current
                // culture's date separator.
                if (this.Session.TestDate.HasValue)
                {
                    return this.Session.TestDate.Value.ToString("dd/MM/yyyy");
                }

                return string.Empty;
            }
        }

        public string TestStartTime
        {
            get
            {
                // Reads the same TestDate as TestDate, formatting only its time in 24-hour form,
                // so a 2:05 pm start prints as 14:05; no date means an empty string.
                if (this.Session.TestDate.HasValue)
                {
                    return this.Session.TestDate.Value.ToString("HH:mm");
                }

                return string.Empty;
            }
        }

        public string TimeZone
        {
            get
            {
                return this.Session.TimeZone;
            }
        }

        public string Weather
        {
            get
            {
                return this.Session.Weather;
            }
        }

        public string WindSpeed
        {
            get
            {
                // The stored double is cast to SpeedKilometresPerHour before being joined to the
                // display speed unit name, giving text of the form value, space, unit in brackets.
                if (!this.Session.WindSpeed.HasValue)
                {
                    return string.Empty;
                }

                return (SpeedKilometresPerHour)this.Session.WindSpeed.Value + " (" + FormatOptions.Instance.Speed.Units.LocalisedString() + ")";
            }
        }

        public string Temperature
        {
            get
            {
                // Formatted the same way as WindSpeed, with a TemperatureDegreeC cast and the
                // temperature unit name; no value gives an empty string.
                if (!this.Session.Temperature.HasValue)
                {
                    return string.Empty;
                }

                return (TemperatureDegreeC)this.Session.Temperature.Value + " (" + FormatOptions.Instance.Temperature.Units.LocalisedString() + ")";
            }
        }

        public string Comments
        {
            get
            {
                return this.Session.Comments;
            }
        }

        public string DriverName
        {
            get
            {
                return this.Session.DriverName;
            }
        }

        public string VehicleModel
        {
            get
            {
                return this.Session.VehicleModel;
            }
        }

        public string VehicleNumber
        {
            get
            {
                return this.Session.VehicleNumber;
            }
        }

        #endregion Public Properties    
    }
}
