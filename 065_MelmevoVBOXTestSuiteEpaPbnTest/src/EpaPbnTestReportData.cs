namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
    using System;
    using System.Globalization;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

    /// <summary>
    /// Class EpaPbnTestReportData.
    /// Implements the <see cref="MultipleRunsReportDataBase{T, U, V, W}" />
    /// </summary>
    /// <seealso cref="MultipleRunsReportDataBase{T, U, V, W}" />
    internal class EpaPbnTestReportData : MultipleRunsReportDataBase<EpaPbnTestSessionData, EpaPbnTestSettings, EpaPbnTestRunResult, EpaPbnTestRunLineResult>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EpaPbnTestReportData" /> class.
        /// </summary>
        /// <param name="header">Header.</param>
        /// <param name="testResult">Test Result.</param>
        /// <param name="lineResult">Test Line Result.</param>
        public EpaPbnTestReportData(ReportHeaderBase<EpaPbnTestSessionData, EpaPbnTestSettings> header, EpaPbnTestRunResult testResult, EpaPbnTestRunLineResult lineResult)
            : base(header, testResult, lineResult)
        {
        }

        /// <summary>
        /// Gets the Caption_Engine.
        /// </summary>
        /// <returns>The Caption_Engine.</returns>
        public string Caption_Engine => Properties.Resources.Caption_Engine;

        /// <summary>
        /// Gets the Caption_KerbMass.
        /// </summary>
        /// <returns>The Caption_KerbMass.</returns>
        public string Caption_KerbMass => Properties.Resources.Caption_KerbMass;

        /// <summary>
        /// Gets the Caption_Length.
        /// </summary>
        /// <returns>The Caption_Length.</returns>
        public string Caption_Length => Properties.Resources.Caption_Length;

        /// <summary>
        /// Gets the Caption_FrontOffset.
        /// </summary>
        /// <returns>The Caption_FrontOffset.</returns>
        public string Caption_FrontOffset => Properties.Resources.Caption_FrontOffset;

        /// <summary>
        /// Gets the Caption_RearOffset.
        /// </summary>
        /// <returns>The Caption_RearOffset.</returns>
        public string Caption_RearOffset => Properties.Resources.Caption_RearOffset;

        /// <summary>
        /// Gets the Caption_StartlineOffset.
        /// </summary>
        /// <returns>The Caption_StartlineOffset.</returns>
        public string Caption_StartlineOffset => Properties.Resources.Caption_StartLineOffset;

        /// <summary>
        /// Gets the Caption_BackgroundNoise.
        /// </summary>
        /// <returns>The Caption_BackgroundNoise.</returns>
        public string Caption_BackgroundNoise => Properties.Resources.Caption_BackgroundNoise;

        /// <summary>
        /// Gets the Caption_Make.
        /// </summary>
        /// <returns>The Caption_Make.</returns>
        public string Caption_Make => Properties.Resources.Caption_Make;

        /// <summary>
        /// Gets the Caption_Dimensions.
        /// </summary>
        /// <returns>The Caption_Dimensions.</returns>
        public string Caption_Dimensions => Properties.Resources.Caption_Dimensions;

        /// <summary>
        /// Gets the Caption_TestCriteria.
        /// </summary>
        /// <returns>The Caption_TestCriteria.</returns>
        public string Caption_TestCriteria => Properties.Resources.Caption_TestCriteria;

        /// <summary>
        /// Gets the Caption_Maximum.
        /// </summary>
        /// <returns>The Caption_Maximum.</returns>
        public string Caption_Maximum => Properties.Resources.Caption_Maximum;

        /// <summary>
        /// Gets the Caption_Dist.
        /// </summary>
        /// <returns>The Caption_Dist.</returns>
        public string Caption_Dist => Properties.Resources.Caption_Dist;

        /// <summary>
        /// Captions for the two microphone columns, read from the plugin's localised resources like
        /// the other captions.
        /// </summary>
        public string Caption_Microphone1 => Properties.Resources.Caption_Microphone1;

        public string Caption_Microphone2 => Properties.Resources.Caption_Microphone2;

        /// <summary>
        /// Gets the Caption_AfterExit.
        /// </summary>
        /// <returns>The Caption_AfterExit.</returns>
        public string Caption_AfterExit => Properties.Resources.Caption_AfterExit;

        /// <summary>
        /// Gets the Caption_Entrance.
        /// </summary>
        /// <returns>The Caption_Entrance.</returns>
        public string Caption_Entrance => Properties.Resources.Caption_Entrance;

        /// <summary>
        /// Gets the Caption_Exit.
        /// </summary>
        /// <returns>The Caption_Exit.</returns>
        public string Caption_Exit => Properties.Resources.Caption_Exit;

        /// <summary>
        /// Gets the Caption_BeforeExit.
        /// </summary>
        /// <returns>The Caption_BeforeExit.</returns>
        public string Caption_BeforeExit => Properties.Resources.Caption_BeforeExit;

        /// <summary>
        /// Gets the Caption_EntranceTemperature.
        /// </summary>
        /// <returns>The Caption_EntranceTemperature.</returns>
        public string Caption_EntranceTemperature => Properties.Resources.Caption_EntranceTemperature;

        /// <summary>
        /// Gets the Caption_Throttle.
        /// </summary>
        /// <returns>The Caption_Throttle.</returns>
        public string Caption_Throttle => Properties.Resources.Caption_Throttle;

        /// <summary>
        /// Gets the Caption_Rpm.
        /// </summary>
        /// <returns>The Caption_Rpm.</returns>
        public string Caption_Rpm => Properties.Resources.Caption_Rpm;

        /// <summary>
        /// Gets the Caption_Wind.
        /// </summary>
        /// <returns>The Caption_Wind.</returns>
        public string Caption_Wind => Properties.Resources.Caption_Wind;

        /// <summary>
        /// Gets the Caption_Ambient.
        /// </summary>
        /// <returns>The Caption_Ambient.</returns>
        public string Caption_Ambient => Properties.Resources.Caption_EntranceAmbient;

        /// <summary>
        /// Gets the Caption_Max.
        /// </summary>
        /// <returns>The Caption_Max.</returns>
        public string Caption_Max => Properties.Resources.Caption_Max;

        /// <summary>
        /// Gets the Caption_Speed.
        /// </summary>
        /// <returns>The Caption_Speed.</returns>
        public string Caption_Speed => Properties.Resources.Caption_Speed;

        /// <summary>
        /// Gets the Humidity.
        /// </summary>
        /// <value>
        /// The Humidity.
        /// </value>
        public string Humidity => string.Format("{0:0.00}%", this.Session.Humidity);

        /// <summary>
        /// Gets the Weather.
        /// </summary>
        /// <value>
        /// The Weather.
        /// </value>
        public string Weather => this.Session.Weather;

        /// <summary>
        /// Gets the WindSpeed.
        /// </summary>
        /// <value>
        /// The WindSpeed.
        /// </value>
        public string WindSpeed => $"{Math.Round(this.Session.WindSpeed, 2)} (m/s)";

        /// <summary>
        /// Gets the BackgroundNoise.
        /// </summary>
        /// <value>
        /// The BackgroundNoise.
        /// </value>
        public string BackgroundNoise => ((SoundDb)this.Session.BackgroundNoise).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Sound.Units.LocalisedString(false) + ")";

        /// <summary>
        /// Gets the Temperature.
        /// </summary>
        /// <value>
        /// The Temperature.
        /// </value>
        public string Temperature => ((TemperatureDegreeC)this.Session.Temperature).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Temperature.Units.LocalisedString(false) + ")";

        /// <summary>
        /// Gets the TrackTemperature.
        /// </summary>
        /// <value>
        /// The TrackTemperature.
        /// </value>
        public string TrackTemperature => ((TemperatureDegreeC)this.Session.TrackTemperature).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Temperature.Units.LocalisedString(false) + ")";

        /// <summary>
        /// Gets the VehicleModel.
        /// </summary>
        /// <value>
        /// The VehicleModel.
        /// </value>
        public string VehicleModel => this.Session.VehicleModel;

        /// <summary>
        /// Gets the VehicleNumber.
        /// </summary>
        /// <value>
        /// The VehicleNumber.
        /// </value>
        public string VehicleNumber => this.Session.VehicleNumber;

        /// <summary>
        /// The stored kerb mass is read as kilograms and shown in the user's chosen mass unit, with
        /// that unit's name in brackets.
        /// </summary>
        public string KerbMass => ((MassKilogram)this.Session.KerbMass).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Mass.Units.LocalisedString(false) + ")";

        public string EngineModel => this.Session.EngineModel;

        public string EngineNumber => this.Session.EngineNumber;

        public string FrontWheelDimensions => this.Session.FrontWheelDimensions;

        public string RearWheelDimensions => this.Session.RearWheelDimensions;

        public string FrontTyreDimensions => this.Session.FrontTyreDimensions;

        public string FrontTyreMake => this.Session.FrontTyreMake;

        public string FrontTyreModel => this.Session.FrontTyreModel;

        /// <summary>
        /// Tyre pressures are stored as psi and converted to the display pressure unit; the rear
        /// tyre pressure below follows the same rule.
        /// </summary>
        public string FrontTyrePressure => ((PressurePsi)this.Session.FrontTyrePressure).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Pressure.Units.LocalisedString(false) + ")";

        public string RearTyreDimensions => this.Session.RearTyreDimensions;

        public string RearTyreMake => this.Session.RearTyreMake;

        public string RearTyreModel => this.Session.RearTyreModel;

        public string RearTyrePressure => ((PressurePsi)this.Session.RearTyrePressure).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Pressure.Units.LocalisedString(false) + ")";

        public string Comments => this.Session.Comments;

        public string DriverName => this.Session.DriverName;

        /// <summary>
        /// TestDate is nullable; with no date both the date and the start time are empty strings.
        /// The format is always day/month/year, whatever the current culture.
        /// </summary>
        public string TestDate => this.Session.TestDate?.ToString("dd/MM/yyyy") ?? string.Empty;

        public string TestStartTime => this.Session.TestDate?.ToString("HH:mm") ?? string.Empty;

        public string TestFacility => this.Session.TestFacility;

        public string TestTrack => this.Session.TestTrack;

        /// <summary>
        /// Offsets are stored in metres and shown in the display distance unit. The front offset
        /// also moves the start point in the test condition.
        /// </summary>
        public string FrontOffset => ((DistanceMetres)this.Session.FrontOffset).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Distance.Units.LocalisedString(false) + ")";

        public string RearOffset => ((DistanceMetres)this.Session.RearOffset).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Distance.Units.LocalisedString(false) + ")";

        /// <summary>
        /// Vehicle length is not stored; it is the sum of the two offsets, e.g. 1.8 m front plus
        /// 2.7 m rear gives 4.5 m.
        /// </summary>
        public string VehicleLength => ((DistanceMetres)(this.Session.FrontOffset + this.Session.RearOffset)).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Distance.Units.LocalisedString(false) + ")";

        /// <summary>
        /// This comes from the test settings, not the session data. It is the same StartLineOffset
        /// used to place the start of the test.
        /// </summary>
        public string StartLineOffset => ((DistanceMetres)this.Settings.StartLineOffset).ToString(CultureInfo.CurrentCulture) + " (" + FormatOptions.Instance.Distance.Units.LocalisedString(false) + ")";

        /// <summary>
        /// Microphone 1 is rounded to one decimal place; Microphone 2 below is passed through
        /// unrounded.
        /// </summary>
        public double Microphone1Maximum => Math.Round(this.TestResult.Microphone1, 1);

        public double Microphone2Maximum => (double)this.TestResult.Microphone2;

        /// <summary>
        /// RPM values are rounded to whole revolutions, while throttle values stay nullable and
        /// unrounded, so a missing throttle reading reaches the report as null.
        /// </summary>
        public double RpmAtEntrance => Math.Round(this.TestResult.RpmAtEntrance);

        public double? ThrottleAtEntrance => this.TestResult.ThrottleAtEntrance;

        public double RpmAtExit => Math.Round(this.TestResult.RpmAtExit);

        public double? ThrottleAtExit => this.TestResult.ThrottleAtExit;

        public double RpmBeforeExit => Math.Round(this.TestResult.RpmBeforeExit);

        public double? ThrottleBeforeExit => this.TestResult.ThrottleBeforeExit;

        public double RpmAfterExit => Math.Round(this.TestResult.RpmAfterExit);

        public double? ThrottleAfterExit => this.TestResult.ThrottleAfterExit;

        /// <summary>
        /// Run distance is rounded to two decimal places, e.g. 20.456 becomes 20.46.
        /// </summary>
        public double RunDistance => Math.Round((double)this.TestResult.Distance, 2);

        /// <summary>
        /// Per-run wind speed and temperature are nullable raw values. They are separate from the
        /// session-level WindSpeed and Temperature strings above.
        /// </summary>
        public double? RunWindSpeed => this.TestResult.WindSpeed;

        public double? RunTemperature => this.TestResult.Temperature;
    }
}
