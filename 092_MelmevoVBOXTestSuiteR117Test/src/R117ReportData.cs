/*
 * Supplies the R117 report with localized captions and display-ready values drawn from the
 * session, settings and test result held by the base class. Captions combine a resource string
 * with the unit label from FormatOptions, or ask the test result for a column caption by key.
 * Session values are interpolated through unit types or formatted directly. Result values are
 * rounded, and a missing value becomes 0. Several numeric properties carry setters and are filled
 * in from outside before the report is rendered.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R117Test
{
    internal class R117ReportData : MultipleRunsReportDataBase<R117SessionData, R117Settings, R117TestResult, R117LineResult>
    {
        #region Constructors

        public R117ReportData(ReportHeaderBase<R117SessionData, R117Settings> header, R117TestResult testResult, R117LineResult lineResult) : base(header, testResult, lineResult)
        {
        }

        #endregion Constructors

        #region Captions

        public string Caption_Engine => Properties.Resources.Caption_Engine;
        public string Caption_KerbMass => Properties.Resources.Caption_KerbMass;
        public string Caption_Length => Properties.Resources.Caption_Length;
        public string Caption_FrontOffset => Properties.Resources.Caption_FrontOffset;
        public string Caption_RearOffset => Properties.Resources.Caption_RearOffset;
        public string Caption_StartlineOffset => Properties.Resources.Caption_StartlineOffset;
        public string Caption_BackgroundNoise => Properties.Resources.Caption_BackgroundNoise;
        public string Caption_Make => Properties.Resources.Caption_Make;
        public string Caption_Dimensions => Properties.Resources.Caption_Dimensions;
        public string Caption_TestCriteria => Properties.Resources.Caption_TestCriteria;
        public string Caption_Maximum => Properties.Resources.Caption_Maximum;
        /// <summary>
        /// nameof passes the resource key string, not its text, so GetColumnCaptionWithUnit
        /// receives "Column_SpeedAtMicrophone" and resolves the caption and unit itself.
        /// </summary>
        public string Caption_SpeedAtMicrophoneColumn => TestResult.GetColumnCaptionWithUnit(nameof(Melmevo.VBOXTestSuite.R117Test.Properties.Resources.Column_SpeedAtMicrophone));
        public string Caption_Mic1MaxColumn => TestResult.GetColumnCaptionWithUnit(nameof(Melmevo.VBOXTestSuite.R117Test.Properties.Resources.Column_Microphone1Maximum));
        public string Caption_Mic2MaxColumn => TestResult.GetColumnCaptionWithUnit(nameof(Melmevo.VBOXTestSuite.R117Test.Properties.Resources.Column_Microphone2Maximum));
        public string Caption_Result => Properties.Resources.Caption_Result;

        public string Caption_MinimumSpeed => $"{Properties.Resources.Caption_MinimumSpeed} ({FormatOptions.Instance.Speed.Units.LocalisedString()})";
        public string Caption_MaximumSpeed => $"{Properties.Resources.Caption_MaximumSpeed} ({FormatOptions.Instance.Speed.Units.LocalisedString()})";
        public string Caption_MaximumSoundPressureLevel => $"{Properties.Resources.Caption_MaximumSoundPressureLevel} ({FormatOptions.Instance.Sound.Units.LocalisedString()})";
        public string Caption_Microphone1Corrected => $"{Properties.Resources.Caption_Microphone1Corrected} ({FormatOptions.Instance.Sound.Units.LocalisedString()})";
        public string Caption_Microphone2Corrected => $"{Properties.Resources.Caption_Microphone2Corrected} ({FormatOptions.Instance.Sound.Units.LocalisedString()})";
        public string Caption_AirTemperatureColumn => TestResult.GetColumnCaptionWithUnit(nameof(Melmevo.VBOXTestSuite.R117Test.Properties.Resources.Column_AirTemperature));
        public string Caption_TestSurfaceTemperatureColumn => TestResult.GetColumnCaptionWithUnit(nameof(Melmevo.VBOXTestSuite.R117Test.Properties.Resources.Column_TestSurfaceTemperature));
        /// <summary>
        /// Here the key is the property name "RunDirection", not a resource name.
        /// </summary>
        public string Caption_DirectionColumn => TestResult.GetColumnCaptionWithUnit(nameof(TestResult.RunDirection));

        public string Caption_ReferenceSpeed => $"{Properties.Resources.Caption_ReferenceSpeed} ({FormatOptions.Instance.Speed.Units.LocalisedString()})";
        public string Caption_TyreClass => Properties.Resources.Caption_TyreClass;
        public string Caption_AverageSoundLevel => $"{Properties.Resources.Caption_AverageSoundLevel} ({FormatOptions.Instance.Sound.Units.LocalisedString()})";
        /// <summary>
        /// These two captions carry no unit suffix, unlike the neighbouring captions.
        /// </summary>
        public string Caption_AverageLogOfSpeeds => $"{Properties.Resources.Caption_AverageLogOfSpeeds}";
        public string Caption_Slope => $"{Properties.Resources.Caption_Slope}";
        public string Caption_TyreRoadNoiseLevel => $"{Properties.Resources.Caption_TyreRoadNoiseLevel} ({FormatOptions.Instance.Sound.Units.LocalisedString()})";
        public string Caption_ReferenceTemperature => $"{Properties.Resources.Caption_ReferenceTemperature} ({FormatOptions.Instance.Temperature.Units.LocalisedString()})";
        /// <summary>
        /// The unit is sound per temperature, built from both unit labels joined by a slash.
        /// </summary>
        public string Caption_CorrectionCoefficient => $"{Properties.Resources.Caption_CorrectionCoefficient} ({FormatOptions.Instance.Sound.Units.LocalisedString()}/{FormatOptions.Instance.Temperature.Units.LocalisedString()})";
        public string Caption_CorrectedValue => $"{Properties.Resources.Caption_CorrectedValue} ({FormatOptions.Instance.Sound.Units.LocalisedString()})";
        public string Caption_FinalCorrectedValue => $"{Properties.Resources.Caption_FinalCorrectedValue} ({FormatOptions.Instance.Sound.Units.LocalisedString()})";

        #endregion Captions

        #region Properties

        /// <summary>
        /// Humidity 45.678 renders as "45.68%".
        /// </summary>
        public string Humidity => $"{Session.Humidity:0.00}%";
        public string Weather => Session.Weather;
        /// <summary>
        /// The value is truncated rather than rounded, so 3.456 becomes "3.45 (m/s)". The unit text
        /// here is fixed, not taken from FormatOptions.
        /// </summary>
        public string WindSpeed => $"{TruncateToDp(Session.WindSpeed, 2)} (m/s)";
        /// <summary>
        /// Casting to the unit type controls how the number is interpolated, while the label comes
        /// from the current format options.
        /// </summary>
        public string BackgroundNoise => $"{(SoundDb)Session.BackgroundNoise} ({FormatOptions.Instance.Sound.Units.LocalisedString()})";
        public string Temperature => $"{(TemperatureDegreeC)Session.Temperature} ({FormatOptions.Instance.Temperature.Units.LocalisedString()})";
        public string TrackTemperature => $"{(TemperatureDegreeC)Session.TrackTemperature} ({FormatOptions.Instance.Temperature.Units.LocalisedString()})";
        public string VehicleModel => Session.VehicleModel;
        public string VehicleNumber => Session.VehicleNumber;
        public string KerbMass => $"{(MassKilogram)Session.KerbMass} ({FormatOptions.Instance.Mass.Units.LocalisedString()})";
        public string EngineModel => Session.EngineModel;
        public string EngineNumber => Session.EngineNumber;
        public string FrontWheelDimensions => Session.FrontWheelDimensions;
        public string RearWheelDimensions => Session.RearWheelDimensions;
        public string FrontTyreDimensions => Session.FrontTyreDimensions;
        public string FrontTyreMake => Session.FrontTyreMake;
        public string FrontTyreModel => Session.FrontTyreModel;
        public string FrontTyrePressure => $"{(PressurePsi)Session.FrontTyrePressure} ({FormatOptions.Instance.Pressure.Units.LocalisedString()})";
        public string RearTyreDimensions => Session.RearTyreDimensions;
        public string RearTyreMake => Session.RearTyreMake;
        public string RearTyreModel => Session.RearTyreModel;
        public string RearTyrePressure => $"{(PressurePsi)Session.RearTyrePressure} ({FormatOptions.Instance.Pressure.Units.LocalisedString()})";
        public string Comments => Session.Comments;
        public string DriverName => Session.DriverName;
        /// <summary>
        /// A null TestDate yields empty strings for both date and time. In a custom format "/" is
        /// replaced by the current culture's date separator, and HH gives a 24-hour clock.
        /// </summary>
        public string TestDate => Session.TestDate?.ToString("dd/MM/yyyy") ?? string.Empty;
        public string TestStartTime => Session.TestDate?.ToString("HH:mm") ?? string.Empty;
        public string TestFacility => Session.TestFacility;
        public string TestTrack => Session.TestTrack;
        public string FrontOffset => $"{(DistanceMetres)Session.FrontOffset} ({FormatOptions.Instance.Distance.Units.LocalisedString()})";
        public string RearOffset => $"{(DistanceMetres)Session.RearOffset} ({FormatOptions.Instance.Distance.Units.LocalisedString()})";
        /// <summary>
        /// Length is the sum of the two offsets, for example 1.5 + 2.5 = 4.
        /// </summary>
        public string VehicleLength => $"{(DistanceMetres)(Session.FrontOffset + Session.RearOffset)} ({FormatOptions.Instance.Distance.Units.LocalisedString()})";
        public string StartLineOffset => $"{(DistanceMetres)Settings.StartLineOffset} ({FormatOptions.Instance.Distance.Units.LocalisedString()})";
        /// <summary>
        /// A null result becomes 0 before rounding to one decimal, so these nullable properties
        /// never return null. For example, 71.46 becomes 71.5.
        /// </summary>
        public double? Microphone1Maximum => Math.Round(TestResult.Microphone1MaximumSoundPressureLevel ?? 0 , 1);
        public double? Microphone2Maximum => Math.Round(TestResult.Microphone2MaximumSoundPressureLevel ?? 0, 1);
        /// <summary>
        /// Speed is rounded to two decimals, unlike the one decimal used for sound and temperature.
        /// </summary>
        public double? SpeedAtMicrophone => Math.Round(TestResult.SpeedAtMicrophone ?? 0,2);
        public double? AirTemperature => Math.Round(TestResult.AirTemperature ?? 0 , 1);

        public double? TestSurfaceTemperature => Math.Round(TestResult.TestSurfaceTemperature ?? 0 , 1);

        /// <summary>
        /// The session's tyre class string is parsed into the enum on every read. Enum.Parse throws
        /// if the string is null or names no TyreClass member, and the same applies to MaximumSpeed
        /// and ReferenceSpeed.
        /// </summary>
        public double? MinimumSpeed => Math.Round(R117TestViewModel.MinimumTestSpeed((TyreClass)Enum.Parse(typeof(TyreClass), Session.TyreClass)),2);
        public double? MaximumSpeed => Math.Round(R117TestViewModel.MaximumTestSpeed((TyreClass)Enum.Parse(typeof(TyreClass), Session.TyreClass)),2);
        public double? ReferenceSpeed => Math.Round(R117TestViewModel.ReferenceTestSpeed((TyreClass)Enum.Parse(typeof(TyreClass), Session.TyreClass)),2);
        public double? MaximumSoundPressureLevel => Settings.MaximumSoundPressureLevel;
        /// <summary>
        /// These four values have no backing logic here and stay null until assigned.
        /// </summary>
        public double? Lbar { get; set; }
        public double? Vbar { get; set; }
        public double? a { get; set; }
        public double? Lr { get; set; }

        /// <summary>
        /// Gives the raw track temperature as a number, next to the formatted TrackTemperature
        /// string.
        /// </summary>
        public double TrackTemperatureValue => Session.TrackTemperature;
		public double ReferenceTemperature => Settings.ReferenceAirTemperature;
		/// <summary>
		/// Set from outside, these three values default to 0 when not assigned.
		/// </summary>
		public double CorrectionCoefficient { get; set; }
		public double CorrectedValue { get; set; }
		public double FinalValue { get; set; }
        public string Direction => TestResult.RunDirection;
        /// <summary>
        /// Unlike the rounded maxima, the corrected microphone values stay null until assigned.
        /// </summary>
        public double? Microphone1Corrected { get; set; }
		public double? Microphone2Corrected { get; set; }
        public string TyreClass => Session.TyreClass;

        #endregion Properties

        /// <summary>
        /// The value is cut, not rounded, to the given number of decimals. For example, with
        /// 3.14159 and 2 places the integer part is 3, the fraction 0.14159 × 100 = 14.159
        /// truncates to 14, and 14 / 100 = 0.14, giving 3.14.
        /// </summary>
        private double TruncateToDp(double value, int decimalPlaces)
        {
            double integerPart = Math.Truncate(value);

            decimal power = (decimal)Math.Pow(10, decimalPlaces);
            // Scaling and truncation happen in decimal, whose base-ten values hold powers of ten
            // exactly. Math.Truncate moves toward zero, so -1.239 gives -1 + -0.23 = -1.23.
            double fractionalPart = (double)(Math.Truncate(Convert.ToDecimal(value - integerPart) * power) / power);

            return integerPart + fractionalPart;
        }
    }
}
