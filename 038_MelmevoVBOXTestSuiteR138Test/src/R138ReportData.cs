/*
 * Flattens session details, settings thresholds and test results into caption and value properties
 * for an R138 report. Captions come either from the R138 resources or from the shared plugin
 * resources aliased as Resources. Column captions ask the test result for the caption with its
 * unit. Physical quantities are cast from the raw session doubles into unit types and formatted in
 * the current culture. A localised unit name from FormatOptions is then appended in brackets.
 * Dates and times use fixed patterns, and wind speed is truncated rather than rounded.
 */
using System.Globalization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;
using R138Resources = Melmevo.VBOXTestSuite.R138Test.Properties.Resources;

namespace Melmevo.VBOXTestSuite.R138Test
{
    internal class R138ReportData : MultipleRunsReportDataBase<R138SessionData, R138Settings, R138TestResult, R138LineResult>
    {
        public R138ReportData(ReportHeaderBase<R138SessionData, R138Settings> header, R138TestResult testResult, R138LineResult lineResult)
            : base(header, testResult, lineResult)
        {
        }

        #region Captions

        public string Caption_Engine => R138Resources.Caption_Engine;

        public string Caption_KerbMass => Resources.KerbMass;

        public string Caption_Length => Resources.Length;

        public string Caption_FrontOffset => R138Resources.Caption_FrontOffset;

        public string Caption_RearOffset => R138Resources.Caption_RearOffset;

        public string Caption_StartlineOffset => R138Resources.Caption_StartlineOffset;

        public string Caption_Conditions => Resources.Conditions;

        public string Caption_TrackTemperature => Resources.TrackTemperature;

        public string Caption_Humidity => Resources.Humidity;

        public string Caption_BackgroundNoise => Resources.BackgroundNoise;

        public string Caption_Tyres => Resources.Tyres;

        public string Caption_Wheels => Resources.Wheels;

        public string Caption_Axle => Resources.Axle;

        public string Caption_Front => Resources.Front;

        public string Caption_Rear => Resources.Rear;

        public string Caption_Make => Resources.Make;

        public string Caption_Size => Resources.Size;

        public string Caption_Pressure => Resources.Pressure;

        public string Caption_Dimensions => Resources.Dimensions;

        public string Caption_TestCriteria => R138Resources.Caption_TestCriteria;

        public string Caption_Lcrs10 => R138Resources.Caption_Lcrs10;

        public string Caption_Lcrs20 => R138Resources.Caption_Lcrs20;

        public string Caption_Lreverse => R138Resources.Caption_Lreverse;

        public string Caption_Maximum => R138Resources.Caption_Maximum;

        /// <summary>
        /// The caption keys are column identifiers that the test result resolves into text that
        /// includes the unit.
        /// </summary>
        public string Caption_Mic1MinColumn => TestResult.GetColumnCaptionWithUnit("Column_Microphone1Minimum");

        public string Caption_Mic2MinColumn => TestResult.GetColumnCaptionWithUnit("Column_Microphone2Minimum");

        public string Caption_Mic1MaxColumn => TestResult.GetColumnCaptionWithUnit("Column_Microphone1Maximum");

        public string Caption_Mic2MaxColumn => TestResult.GetColumnCaptionWithUnit("Column_Microphone2Maximum");

        public string Caption_StartSpeedColumn => TestResult.GetColumnCaptionWithUnit("Column_SpeedStart");

        public string Caption_EndSpeedColumn => TestResult.GetColumnCaptionWithUnit("Column_SpeedEnd");

        public string Caption_Average => R138Resources.Caption_Average;

        public string Caption_Result => R138Resources.Caption_Result;

        #endregion

        /// <summary>
        /// Rounds to two decimals in the current culture. For example, 45.678 gives "45.68%".
        /// </summary>
        public string Humidity => string.Format("{0:0.00}%", Session.Humidity);

        public string Weather => Session.Weather;

        /// <summary>
        /// Truncates instead of rounding and uses a fixed "(m/s)" label rather than a localised
        /// unit. For example, 3.456 gives "3.45 (m/s)".
        /// </summary>
        public string WindSpeed => string.Format("{0} (m/s)", TruncateToDp(Session.WindSpeed, 2));

        /// <summary>
        /// Casting to SoundDb lets the unit type format the value. The unit label comes from the
        /// sound format options, not from the value.
        /// </summary>
        public string BackgroundNoise => $"{((SoundDb)Session.BackgroundNoise).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Sound.Units.LocalisedString(false)})";

        public string Temperature => $"{((TemperatureDegreeC)Session.Temperature).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Temperature.Units.LocalisedString(false)})";

        public string TrackTemperature => $"{((TemperatureDegreeC)Session.TrackTemperature).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Temperature.Units.LocalisedString(false)})";

        public string VehicleModel => Session.VehicleModel;

        public string VehicleNumber => Session.VehicleNumber;

        public string KerbMass => $"{((MassKilogram)Session.KerbMass).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Mass.Units.LocalisedString(false)})";

        public string EngineModel => Session.EngineModel;

        public string EngineNumber => Session.EngineNumber;

        public string FrontWheelDimensions => Session.FrontWheelDimensions;

        public string RearWheelDimensions => Session.RearWheelDimensions;

        public string FrontTyreDimensions => Session.FrontTyreDimensions;

        public string FrontTyreMake => Session.FrontTyreMake;

        public string FrontTyreModel => Session.FrontTyreModel;

        public string FrontTyrePressure => $"{((PressurePsi)Session.FrontTyrePressure).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Pressure.Units.LocalisedString(false)})";

        public string RearTyreDimensions => Session.RearTyreDimensions;

        public string RearTyreMake => Session.RearTyreMake;

        public string RearTyreModel => Session.RearTyreModel;

        public string RearTyrePressure => $"{((PressurePsi)Session.RearTyrePressure).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Pressure.Units.LocalisedString(false)})";

        /// <summary>
        /// The four limit properties return the raw settings doubles without unit formatting.
        /// </summary>
        public double Lcrs10 => Settings.MinimumSoundPressureLevel10;

        public double Lcrs20 => Settings.MinimumSoundPressureLevel20;

        public double Lreverse => Settings.MinimumSoundPressureLevelRev;

        public double Lmaximum => Settings.MaximumSoundPressureLevel;

        public string Comments => Session.Comments;

        public string DriverName => Session.DriverName;

        /// <summary>
        /// Uses a fixed day/month/year pattern whatever the culture. The result is empty when no
        /// test date is set.
        /// </summary>
        public string TestDate => Session.TestDate?.ToString("dd/MM/yyyy") ?? string.Empty;

        /// <summary>
        /// Uses 24-hour time from the same TestDate and is empty when it is null.
        /// </summary>
        public string TestStartTime => Session.TestDate?.ToString("HH:mm") ?? string.Empty;

        public string TestFacility => Session.TestFacility;

        public string TestTrack => Session.TestTrack;

        public string FrontOffset => $"{((DistanceMetres)Session.FrontOffset).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Distance.Units.LocalisedString(false)})";

        public string RearOffset => $"{((DistanceMetres)Session.RearOffset).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Distance.Units.LocalisedString(false)})";

        /// <summary>
        /// Length is the sum of the two offsets. For example, a front offset of 1.2 and a rear
        /// offset of 3.1 give 4.3.
        /// </summary>
        public string VehicleLength => $"{((DistanceMetres)(Session.FrontOffset + Session.RearOffset)).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Distance.Units.LocalisedString(false)})";

        public string StartLineOffset => $"{((DistanceMetres)Settings.StartLineOffset).ToString(CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Distance.Units.LocalisedString(false)})";

        /// <summary>
        /// The cast exposes the result values as nullable doubles for the report.
        /// </summary>
        public double? Microphone1Maximum => (double?)TestResult.Microphone1Maximum;

        public double? Microphone2Maximum => (double?)TestResult.Microphone2Maximum;

        public double? Microphone1Minimum => (double?)TestResult.Microphone1Minimum;

        public double? Microphone2Minimum => (double?)TestResult.Microphone2Minimum;

        /// <summary>
        /// Passes the result's Category through unchanged.
        /// </summary>
        public string ValidationCategory => TestResult.Category;

        /// <summary>
        /// Keeps the integer part as a double and truncates only the fraction. The fraction is
        /// converted to decimal, scaled, truncated and scaled back. For example, 3.456 at 2 places
        /// gives 3 + 45/100 = 3.45. -3.456 gives -3.45, because both truncations go toward zero.
        /// NaN or infinite input makes Convert.ToDecimal throw an OverflowException.
        /// </summary>
        private double TruncateToDp(double value, int decimalPlaces)
        {
            var tr = System.Math.Truncate(value);
            var sf = (decimal)System.Math.Pow(10, decimalPlaces);
            return tr + (double)(System.Math.Truncate(System.Convert.ToDecimal(value - tr) * sf) / sf);
        }
    }
}
