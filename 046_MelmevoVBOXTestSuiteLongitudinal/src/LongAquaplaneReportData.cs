/*
 * Turns one test result and its report header into flat values for a report. The constructor
 * copies time and distance, passes the speeds and the aquaplane distance through the inherited
 * converters, rounds the per-wheel maximum slips and keeps the largest one. Session details are
 * read again through header and SessionKey on every property access. The section-hidden flags
 * decide when a whole block has nothing to show, and the captions come from the test result's
 * column names or from resources.
 */
using System;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    public class LongAquaplaneReportData : MultipleRunsReportDataBase
    {
        #region Members 
        /// <summary>
        /// Kept so that the session properties can look up session data through SessionKey later.
        /// </summary>
        private readonly LongAquaplaneReportHeader header;
        #endregion

        #region Constructors

        public LongAquaplaneReportData(LongAquaplaneReportHeader header, LongAquaplaneTestResult test, LongAquaplaneLineResult line)
            : base(header, test, line)
        {
            this.header = header;

            // With a null test, every value keeps its default: speeds and distance 0, per-wheel
            // slips null, SlipMax 0, Aquaplane null.
            if (test != null)
            {
                if (test.Time.HasValue)
                {
                    testTime = (double)test.Time.Value;
                }

                if (test.Distance.HasValue)
                {
                    distance = (double)test.Distance.Value;
                }

                if (test.EntrySpeed.HasValue)
                {
                    // The unit-typed value is unboxed to double and passed to the inherited
                    // speedConverter with no target type, parameter or culture. The result is cast
                    // back to double.
                    EntrySpeed = (double)speedConverter.Convert(Convert.ToDouble((double)test.EntrySpeed.Value), null, null, null);
                }

                if (test.AquaplaneSpeed.HasValue)
                {
                    AquaplaneSpeed = (double)speedConverter.Convert(Convert.ToDouble((double)test.AquaplaneSpeed.Value), null, null, null);
                }

                if (test.AquaplaneDistance.HasValue)
                {
                    AquaplaneDistance = (double)distanceConverter.Convert(Convert.ToDouble((double)test.AquaplaneDistance.Value), null, null, null);
                }

                // Each wheel is rounded according to the user's percent settings. SlipMax starts
                // at 0 and only ever rises. For example, FL 4.2, FR 7.9, RL absent and RR 6.0 give
                // 7.9; if all values are negative or absent, it stays 0.
                if (test.FLMaxSlip != null)
                {
                    FLSlipMax = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(Convert.ToDouble(test.FLMaxSlip), ParameterUnitType.Percent);
                    if (FLSlipMax.HasValue)
                    {
                        if (FLSlipMax.Value > SlipMax)
                        {
                            SlipMax = FLSlipMax.Value;
                        }
                    }
                }

                if (test.FRMaxSlip != null)
                {
                    FRSlipMax = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(Convert.ToDouble(test.FRMaxSlip), ParameterUnitType.Percent);
                    if (FRSlipMax.HasValue)
                    {
                        if (FRSlipMax.Value > SlipMax)
                        {
                            SlipMax = FRSlipMax.Value;
                        }
                    }
                }

                if (test.RLMaxSlip != null)
                {
                    RLSlipMax = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(Convert.ToDouble(test.RLMaxSlip), ParameterUnitType.Percent);
                    if (RLSlipMax.HasValue)
                    {
                        if (RLSlipMax.Value > SlipMax)
                        {
                            SlipMax = RLSlipMax.Value;
                        }
                    }
                }

                if (test.RRMaxSlip != null)
                {
                    RRSlipMax = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(Convert.ToDouble(test.RRMaxSlip), ParameterUnitType.Percent);
                    if (RRSlipMax.HasValue)
                    {
                        if (RRSlipMax.Value > SlipMax)
                        {
                            SlipMax = RRSlipMax.Value;
                        }
                    }
                }

                // The aquaplane verdict is copied as text, without conversion.
                Aquaplane = test.Aquaplane;
            }
        }
        #endregion

        #region Public properties

        public double EntrySpeed { get; set; }

        public double AquaplaneSpeed { get; set; }

        public double AquaplaneDistance { get; set; }

        public string Aquaplane { get; set; }

        public double? FLSlipMax { get; set; }

        public double? FRSlipMax { get; set; }

        public double? RLSlipMax { get; set; }

        public double? RRSlipMax { get; set; }

        public double SlipMax { get; set; }

        /// <summary>
        /// Every session property calls GetSessiondata again instead of caching the result.
        /// </summary>
        public string VehicleModel => header.GetSessiondata(SessionKey).VehicleModel;

        public string VehicleNumber => header.GetSessiondata(SessionKey).VehicleNumber;

        public string DriverName => header.GetSessiondata(SessionKey).DriverName;

        /// <summary>
        /// Formats the date as dd/MM/yyyy, or as an empty string when there is none, so
        /// IsSection1Hidden can treat it as absent.
        /// </summary>
        public string TestDate => header.GetSessiondata(SessionKey).TestDate.HasValue ? header.GetSessiondata(SessionKey).TestDate.Value.ToString("dd/MM/yyyy") : string.Empty;

        public string TestTrack => header.GetSessiondata(SessionKey).TestTrack;

        public string TestFacility => header.GetSessiondata(SessionKey).TestFacility;

        public string Comments => header.GetSessiondata(SessionKey).Comments;

        public string Weather => header.GetSessiondata(SessionKey).Weather;

        /// <summary>
        /// Casts the raw number to a unit type for formatting, then appends the localised unit
        /// label. This string is never empty.
        /// </summary>
        public string TrackTemperature => ((TemperatureDegreeC)header.GetSessiondata(SessionKey).TrackTemperature).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString(false);

        public string Temperature => ((TemperatureDegreeC)header.GetSessiondata(SessionKey).Temperature).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString(false);

        public string WindSpeed => ((SpeedKilometresPerHour)header.GetSessiondata(SessionKey).WindSpeed).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString(false);

        /// <summary>
        /// The raw humidity number has a percent sign appended, with no unit conversion.
        /// </summary>
        public string Humidity => header.GetSessiondata(SessionKey).Humidity + "%";

        public string FrontWheelDimensions => header.GetSessiondata(SessionKey).FrontWheelDimensions;

        public string RearWheelDimensions => header.GetSessiondata(SessionKey).RearWheelDimensions;

        public string FrontTyreMake => header.GetSessiondata(SessionKey).FrontTyreMake;

        public string FrontTyreModel => header.GetSessiondata(SessionKey).FrontTyreModel;

        public string FrontTyreDimensions => header.GetSessiondata(SessionKey).FrontTyreDimensions;

        /// <summary>
        /// Formatted through PressurePsi with no unit suffix added.
        /// </summary>
        public string FrontTyrePressure => ((PressurePsi)header.GetSessiondata(SessionKey).FrontTyrePressure).ToString();

        public string RearTyreMake => header.GetSessiondata(SessionKey).RearTyreMake;

        public string RearTyreModel => header.GetSessiondata(SessionKey).RearTyreModel;

        public string RearTyreDimensions => header.GetSessiondata(SessionKey).RearTyreDimensions;

        public string RearTyrePressure => ((PressurePsi)header.GetSessiondata(SessionKey).RearTyrePressure).ToString();


        /// <summary>
        /// Hidden only when every identity and context string is null or empty.
        /// </summary>
        public bool IsSection1Hidden =>
            string.IsNullOrEmpty(VehicleModel) &&
            string.IsNullOrEmpty(VehicleNumber) &&
            string.IsNullOrEmpty(DriverName) &&
            string.IsNullOrEmpty(TestTrack) &&
            string.IsNullOrEmpty(TestFacility) &&
            string.IsNullOrEmpty(Comments) &&
            string.IsNullOrEmpty(TestDate);

        /// <summary>
        /// Checks the raw numbers against 0 rather than the formatted strings, which always contain
        /// unit text and so are never empty.
        /// </summary>
        public bool IsSection2Hidden =>
            string.IsNullOrEmpty(Weather) &&
            header.GetSessiondata(SessionKey).Temperature == 0 &&
            header.GetSessiondata(SessionKey).TrackTemperature == 0 &&
            header.GetSessiondata(SessionKey).Humidity == 0 &&
            header.GetSessiondata(SessionKey).WindSpeed == 0;

        /// <summary>
        /// Tyre pressures are checked as raw zeros for the same reason.
        /// </summary>
        public bool IsSection3Hidden =>
             string.IsNullOrEmpty(FrontWheelDimensions) &&
             string.IsNullOrEmpty(RearWheelDimensions) &&
             string.IsNullOrEmpty(FrontTyreMake) &&
             string.IsNullOrEmpty(FrontTyreModel) &&
             string.IsNullOrEmpty(RearTyreMake) &&
             string.IsNullOrEmpty(RearTyreModel) &&
             string.IsNullOrEmpty(FrontTyreDimensions) &&
             string.IsNullOrEmpty(RearTyreDimensions) &&
             header.GetSessiondata(SessionKey).FrontTyrePressure == 0 &&
             header.GetSessiondata(SessionKey).RearTyrePressure == 0;

        /// <summary>
        /// Column captions cast TestResult to LongAquaplaneTestResult and look up a column key, so
        /// any other result type throws on access.
        /// </summary>
        public string Caption_EntrySpeedColumn => ((LongAquaplaneTestResult)TestResult).GetColumnCaptionWithUnit("EntrySpeed");

        /// <summary>
        /// These captions are fixed localised resource strings with no unit attached.
        /// </summary>
        public string Caption_AvgSpeedAqua => Resources.AvgSpeedAqua;

        public string Caption_AvgDistAqua => Resources.AvgDistAqua;

        public string Caption_MaxSlip => Resources.MaxSlip;

        public string Caption_Slip => Resources.Slip;

        public string Caption_ReportTableHeader => Resources.ReportTableHeader;

        public string Caption_Aquaplane => Resources.Aquaplane;

        public string Caption_AquaplaneSpeedColumn => ((LongAquaplaneTestResult)TestResult).GetColumnCaptionWithUnit("AquaplaneSpeed");

        public string Caption_AquaplaneDistanceColumn => ((LongAquaplaneTestResult)TestResult).GetColumnCaptionWithUnit("AquaplaneDistance");

        public string Caption_AquaplaneColumn => ((LongAquaplaneTestResult)TestResult).GetColumnCaptionWithUnit("Aquaplane");

        /// <summary>
        /// The per-wheel keys use an underscore form (FL_MaxSlip), unlike the property names.
        /// </summary>
        public string Caption_FLMaxSlipColumn => ((LongAquaplaneTestResult)TestResult).GetColumnCaptionWithUnit("FL_MaxSlip");

        public string Caption_FRMaxSlipColumn => ((LongAquaplaneTestResult)TestResult).GetColumnCaptionWithUnit("FR_MaxSlip");

        public string Caption_RLMaxSlipColumn => ((LongAquaplaneTestResult)TestResult).GetColumnCaptionWithUnit("RL_MaxSlip");

        public string Caption_RRMaxSlipColumn => ((LongAquaplaneTestResult)TestResult).GetColumnCaptionWithUnit("RR_MaxSlip");

        #endregion
    }
}
