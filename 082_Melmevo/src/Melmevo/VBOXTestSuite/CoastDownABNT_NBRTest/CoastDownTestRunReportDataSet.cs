/*
 * Turns one coast-down session's stored data into display strings for a report, reading from the
 * Session, Header and TestResult supplied by the multiple-runs base class. Nullable measurements
 * are cast to unit types, formatted, and given the localised unit name from FormatOptions, or
 * shown as "--" when absent. The CV0 and CV2 values are looked up by SessionKey in the header,
 * which must be a CoastDownABNT_NBRReportHeader. The three IsSection…Hidden flags combine the same
 * fields so a report block can be hidden when none of its values are set.
 */
using System;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest.Properties;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    /// <summary>
    /// Encapsulates report data for CoastdownAbnt.
    /// </summary>
    public class CoastDownTestRunReportDataSet : MultipleRunsReportDataBase<CoastDownABNT_NBRSessionData, CoastDownABNT_NBRSettings, CoastDownABNT_NBRTestResult, CoastDownABNT_NBRLineResult>
    {
        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="header"></param>
        /// <param name="testResult"></param>
        /// <param name="lineResult"></param>
        public CoastDownTestRunReportDataSet(ReportHeaderBase<CoastDownABNT_NBRSessionData, CoastDownABNT_NBRSettings> header, CoastDownABNT_NBRTestResult testResult, CoastDownABNT_NBRLineResult lineResult) : base(header, testResult, lineResult)
        { }

        /// <summary>
        /// Start time period column caption.
        /// </summary>
        public string Caption_StartTimeColumn
        {
            get
            {
                // The caption comes from the test result's "TestStartTime" column, so it follows
                // whatever caption and unit that result holds for the column.
                return TestResult.GetColumnCaptionWithUnit("TestStartTime");
            }
        }

        /// <summary>
        /// CV0.
        /// </summary>
        public string CV0
        {
            get
            {
                // Header is cast to CoastDownABNT_NBRReportHeader, so a header of any other type
                // throws InvalidCastException; a session with no entry in CV0s shows "--".
                if (((CoastDownABNT_NBRReportHeader)Header).CV0s.ContainsKey(SessionKey))
                {
                    // "P1" multiplies by 100 and keeps one decimal, so a stored 0.0234 shows as
                    // 2.3 with a percent sign placed by the current culture.
                    return ((CoastDownABNT_NBRReportHeader)Header).CV0s[SessionKey].ToString("P1");
                }
                else
                {
                    return "--";
                }
            }
        }

        /// <summary>
        /// CV2.
        /// </summary>
        public string CV2
        {
            get
            {
                // Same rule as CV0, but reads the CV2s dictionary of the same header.
                if (((CoastDownABNT_NBRReportHeader)Header).CV2s.ContainsKey(SessionKey))
                {
                    return ((CoastDownABNT_NBRReportHeader)Header).CV2s[SessionKey].ToString("P1");
                }
                else
                {
                    return "--";
                }
            }
        }

        /// <summary>
        /// Test start date.
        /// </summary>
        public string TestDate
        {
            get
            {
                //DD/MM/YYYY
                if (Session.TestDate.HasValue)
                {
                    // Day and month take two digits each and the year four; in a .NET custom
                    // format each "/" is replaced by the current culture's date separator.
                    return Session.TestDate.Value.ToString("dd/MM/yyyy");
                }
                else
                {
                    // An empty string rather than "--" is returned here so that IsSection1Hidden
                    // counts a missing date as empty.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// GPS Timezone.
        /// </summary>
        public string TimeZone
        {
            get
            {
                return Session.TimeZone;
            }
        }

        /// <summary>
        /// True when the time zone offset is zero or not set.
        /// </summary>
        public bool IsUtcTimeZone
        {
            get
            {
                // Only an offset of exactly zero seconds counts as UTC; a missing offset also
                // counts as UTC.
                if (Session.TimeZoneOffSetInSeconds.HasValue)
                {
                    return Session.TimeZoneOffSetInSeconds.Value == 0;
                }
               else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Test track name.
        /// </summary>
        public string TestTrack
        {
            get
            {
                return Session.TestTrack;
            }
        }

        /// <summary>
        /// Test facility name.
        /// </summary>
        public string TestFacility
        {
            get
            {
                return Session.TestFacility;
            }
        }

        /// <summary>
        /// Test notes.
        /// </summary>
        public string Comments
        {
            get
            {
                return Session.Comments;
            }
        }

        /// <summary>
        /// Vehicle model.
        /// </summary>
        public string VehicleModel
        {
            get
            {
                return Session.VehicleModel;
            }
        }

        /// <summary>
        /// Driver.
        /// </summary>
        public string DriverName
        {
            get
            {
                return Session.DriverName;
            }
        }

        /// <summary>
        /// Vehicle weight.
        /// </summary>
        public string EffectiveWeight
        {
            get
            {
                // Unlike the other measurements, the weight has no missing-value check; it is cast
                // to MassKilogram, formatted by that type and followed by the localised name of
                // the mass unit chosen in FormatOptions.
                return ((MassKilogram)Session.EffectiveWeight).ToString() + " " + FormatOptions.Instance.Mass.Units.LocalisedString();
            }
        }

        /// <summary>
        /// Atmosferic pressure
        /// </summary>
        public string AtmosphericPressure
        {
            get
            {
                if (Session.AtmosphericPressure.HasValue)
                {
                    // The stored value is cast to PressurePsi for formatting, and the unit name
                    // comes from the pressure units set in FormatOptions.
                    return ((PressurePsi)Session.AtmosphericPressure.Value).ToString() + " " + FormatOptions.Instance.Pressure.Units.LocalisedString();
                }
                else
                {
                    // Because a missing value gives "--" and never an empty string,
                    // IsSection2Hidden tests Session.AtmosphericPressure directly instead of this
                    // property.
                    return "--";
                }
            }
        }

        /// <summary>
        /// Temperature
        /// </summary>
        public string Temperature
        {
            get
            {
                if (Session.Temperature.HasValue)
                {
                    // Formatted through TemperatureDegreeC with the temperature unit name from
                    // FormatOptions; "--" when no temperature was recorded.
                    return ((TemperatureDegreeC)Session.Temperature.Value).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString();
                }
                else
                {
                    return "--";
                }

            }
        }

        /// <summary>
        /// Weather
        /// </summary>
        public string Weather
        {
            get
            {
                return Session.Weather;
            }
        }

        /// <summary>
        /// WindSpeed
        /// </summary>
        public string WindSpeed
        {
            get
            {
                if (Session.WindSpeed.HasValue)
                {
                    // Formatted through SpeedKilometresPerHour with the speed unit name from
                    // FormatOptions; "--" when no wind speed was recorded.
                    return ((SpeedKilometresPerHour)Session.WindSpeed.Value).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString();
                }
                else
                {
                    return "--";
                }
            }
        }

        /// <summary>
        /// Tyre ID number - that uniquely identifies the tyre
        /// </summary>
        public string FrontTyreIDNumber
        {
            get
            {
                return Session.FrontTyreIDNumber;
            }
        }

        /// <summary>
        /// Tyre size
        /// </summary>
        public string FrontTyreSize
        {
            get
            {
                return Session.FrontTyreSize;
            }
        }

        /// <summary>
        /// Tyre manufacturer
        /// </summary>
        public string FrontTyreManufacturer
        {
            get
            {
                return Session.FrontTyreManufacturer;
            }
        }

        /// <summary>
        /// Tyre name
        /// </summary>
        public string FrontTyreName
        {
            get
            {
                return Session.FrontTyreName;
            }
        }

        /// <summary>
        /// Run Use.
        /// </summary>
        public string Caption_RunUse
        {
            get
            {
                // Unlike the other captions, this one is a fixed localised resource string, not
                // taken from the test result.
                return Resources.RunUse;
            }
        }

        /// <summary>
        /// Front Tyre pressure
        /// </summary>
        public string FrontTyrePressure
        {
            get
            {
                if (Session.FrontTyrePressure.HasValue)
                {
                    // Same pattern as atmospheric pressure: PressurePsi formatting plus the
                    // pressure unit name, or "--" when unset.
                    return ((PressurePsi)Session.FrontTyrePressure.Value).ToString() + " " + FormatOptions.Instance.Pressure.Units.LocalisedString();
                }
                else
                {
                    return "--";
                }
            }
        }

        /// <summary>
        /// Tyre ID number - that uniquely identifies the tyre
        /// </summary>
        public string BackTyreIDNumber
        {
            get
            {
                return Session.BackTyreIDNumber;
            }
        }

        /// <summary>
        /// Tyre size
        /// </summary>
        public string BackTyreSize
        {
            get
            {
                return Session.BackTyreSize;
            }
        }

        /// <summary>
        /// Tyre manufacturer
        /// </summary>
        public string BackTyreManufacturer
        {
            get
            {
                return Session.BackTyreManufacturer;
            }
        }

        /// <summary>
        /// Tyre name
        /// </summary>
        public string BackTyreName
        {
            get
            {
                return Session.BackTyreName;
            }
        }
        /// <summary>
        /// Back Tyre pressure
        /// </summary>
        public string BackTyrePressure
        {
            get
            {
                if (Session.BackTyrePressure.HasValue)
                {
                    // Same formatting as the front tyre pressure, applied to the rear tyre value.
                    return ((PressurePsi)Session.BackTyrePressure.Value).ToString() + " " + FormatOptions.Instance.Pressure.Units.LocalisedString();
                }
                else
                {
                    return "--";
                }
            }
        }
        /// <summary>
        /// Checks if section1 is null
        /// </summary>
        public bool IsSection1Hidden
        {
            get
            {
                // The section is hidden only when all six general fields are null or empty; a
                // missing test date counts because TestDate returns an empty string for it.
                return string.IsNullOrEmpty(VehicleModel) && string.IsNullOrEmpty(DriverName)
                    && string.IsNullOrEmpty(TestTrack) && string.IsNullOrEmpty(TestFacility) 
                    && string.IsNullOrEmpty(Comments) && string.IsNullOrEmpty(TestDate);
            }
        }
        /// <summary>
        /// Checks if section2 is null
        /// </summary>
        public bool IsSection2Hidden
        {
            get
            {
                // The HasValue checks go to Session because the formatted properties return "--"
                // for missing values and would never count as empty.
                return (string.IsNullOrEmpty(Weather) && !Session.Temperature.HasValue 
                   && !Session.AtmosphericPressure.HasValue && !Session.WindSpeed.HasValue) ? true : false;
            }
        }
        /// <summary>
        /// Checks if section3 is null
        /// </summary>
        public bool IsSection3Hidden
        {
            get
            {
                // Hidden only when all ten front and rear tyre fields are missing; pressures are
                // checked through Session because their formatted form is "--" when unset.
                return (string.IsNullOrEmpty(FrontTyreName) && string.IsNullOrEmpty(FrontTyreManufacturer)
                    && !Session.FrontTyrePressure.HasValue && string.IsNullOrEmpty(FrontTyreSize) && string.IsNullOrEmpty(FrontTyreIDNumber)
                    && string.IsNullOrEmpty(BackTyreName) && string.IsNullOrEmpty(BackTyreManufacturer) && !Session.BackTyrePressure.HasValue 
                    && string.IsNullOrEmpty(BackTyreSize) && string.IsNullOrEmpty(BackTyreIDNumber)) ? true : false;
            }
        }
    }
}
