/*
 * Turns one brake test's session details and run results into strings and numbers for binding into
 * the report layout. Session fields are read from the base class's Session, and some are formatted
 * with unit casts or a localised unit name. Each IsSectionNHidden flag reports when all of that
 * section's fields are empty or zero. The result values are converted to display units and fall
 * back to 0 when missing. The captions come from the resource strings and the test's column
 * captions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;

#nullable disable
namespace Melmevo.VBOXTestSuite.BrakeTest
{
    public abstract class BrakeTestReportDataBase : MultipleRunsReportDataBase<BrakeTestSessionData, BrakeTestSettingsBase, TestResultBase, LineResultBase>
    {
        /// <summary>
        /// The constructor's test and line arguments are kept here under their base types. The
        /// result properties below therefore test for and cast back to TestResultBase and
        /// LineResultBase before reading values.
        /// </summary>
        private TestRunResultBase test;
        private TestRunLineResultBase lineResult;
        private BrakeTestReportHeaderBase header;
        
        public BrakeTestReportDataBase(BrakeTestReportHeaderBase header, TestResultBase test, LineResultBase line)
            : base(header, test, line)
        {
            this.header = header;
            this.test = test;
            this.lineResult = line;
         }

        #region Session Data

        // Section 1 fields
        public string VehicleModel { get { return this.Session.VehicleModel; } }
        public string VehicleNumber { get { return this.Session.VehicleNumber; } }
        public string DriverName { get { return this.Session.DriverName; } }
        public string Transmission { get { return this.Session.Transmission; } }
        public string EngineSize { get { return this.Session.EngineSize; } }
        public string Power { get { return this.Session.Power; } }
        public string ABSESCManufacturer { get { return this.Session.ABSESCManufacturer; } }
        public string ABSESCModel { get { return this.Session.ABSESCModel; } }
        public string ABSESCHardwareSoftware { get { return this.Session.ABSESCHardwareSoftware; } }
        /// <summary>
        /// The date is written as zero-padded day/month/four-digit year. A missing date gives an
        /// empty string, which IsSection1Hidden counts as empty.
        /// </summary>
        public string TestDate { get { return (this.Session.TestDate.HasValue ? this.Session.TestDate.Value.ToString("dd/MM/yyyy") : string.Empty); } }
        public string TestTrack { get { return this.Session.TestTrack; } }
        public string TestFacility { get { return this.Session.TestFacility; } }
        public string Comments { get { return this.Session.Comments; } }
                
        // Section 2 fields
        public string RoadType { get { return this.Session.RoadType; } }
        public string Weather { get { return this.Session.Weather; } }
        public string TrackTemperature
        {
            get
            {
                // The value is cast to TemperatureDegreeC, and its string form is followed by a
                // space and the localised name of the temperature unit set in the global
                // FormatOptions.
                return (TemperatureDegreeC)this.Session.TrackTemperature + " " + FormatOptions.Instance.Temperature.Units.LocalisedString();
            }
        }
        public string Temperature
        {
            get
            {
                return (TemperatureDegreeC)this.Session.Temperature + " " + FormatOptions.Instance.Temperature.Units.LocalisedString();
            }
        }
        public string WindSpeed
        {
            get
            {
                return (SpeedKilometresPerHour)this.Session.WindSpeed + " " + FormatOptions.Instance.Speed.Units.LocalisedString();
            }
        }
        public string Humidity 
        { 
            get
            {
                // Humidity is shown as the raw number with a percent sign, and no unit conversion
                // is applied.
                return this.Session.Humidity.ToString() + "%";
            }
        }
        // Section 3 fields
        public string FrontAxleBrake { get { return this.Session.FrontAxleBrake; } }
        public string FrontAxleDiscDrum { get { return this.Session.FrontAxleDiscDrum; } }
        public string FrontAxlePads { get { return this.Session.FrontAxlePads; } }
        public string RearAxleBrake { get { return this.Session.RearAxleBrake; } }
        public string RearAxleDiscDrum { get { return this.Session.RearAxleDiscDrum; } }
        public string RearAxlePads { get { return this.Session.RearAxlePads; } }
        /// <summary>
        /// Concatenating with an empty string turns the MassKilogram value into its string form.
        /// Unlike the temperature and speed fields, no unit name is appended.
        /// </summary>
        public string FrontAxleWeightLaden { get   { return (MassKilogram)this.Session.FrontAxleWeightLaden + ""; } }
        public string FrontAxleWeightUnladen { get { return (MassKilogram)this.Session.FrontAxleWeightUnladen + ""; } }
        public string RearAxleWeightLaden { get { return (MassKilogram)this.Session.RearAxleWeightLaden + ""; } }
        public string RearAxleWeightUnladen { get  { return (MassKilogram)this.Session.RearAxleWeightUnladen + ""; } }
        // Section 4 fields
        public string FrontWheelMaterial { get { return this.Session.FrontWheelMaterial; } }
        public string FrontWheelDimensions { get { return this.Session.FrontWheelDimensions; } }
        public string RearWheelMaterial { get { return this.Session.RearWheelMaterial; } }
        public string RearWheelDimensions { get { return this.Session.RearWheelDimensions; } }
        public string FrontTyreMake { get { return this.Session.FrontTyreMake; } }
        public string FrontTyreModel { get { return this.Session.FrontTyreModel; } }
        public string FrontTyreDimensions { get { return this.Session.FrontTyreDimensions; } }
        /// <summary>
        /// This uses the same string conversion as the axle weights, applied here to a PressurePsi
        /// cast.
        /// </summary>
        public string FrontTyrePressureLaden { get { return (PressurePsi)this.Session.FrontTyrePressureLaden + ""; } }
        public string FrontTyrePressureUnLaden { get { return (PressurePsi)this.Session.FrontTyrePressureUnladen + ""; } }
        public string RearTyreMake { get { return this.Session.RearTyreMake; } }
        public string RearTyreModel { get { return this.Session.RearTyreModel; } }
        public string RearTyreDimensions { get { return this.Session.RearTyreDimensions; } }
        public string RearTyrePressureLaden { get { return (PressurePsi)this.Session.RearTyrePressureLaden + ""; } }
        public string RearTyrePressureUnLaden { get { return (PressurePsi)this.Session.RearTyrePressureUnladen + ""; } }

        // Are the section empty
        public bool IsSection1Hidden
        {
            get
            {
                // Section 1 is hidden only when every one of its ten text fields is null or empty;
                // a single filled field shows the whole section.
                if (string.IsNullOrEmpty(this.VehicleModel) &&
                    string.IsNullOrEmpty(this.VehicleNumber) &&
                    string.IsNullOrEmpty(this.Transmission) &&
                    string.IsNullOrEmpty(this.EngineSize) &&
                    string.IsNullOrEmpty(this.Power) &&
                    string.IsNullOrEmpty(this.DriverName) &&
                    string.IsNullOrEmpty(this.TestTrack) &&
                    string.IsNullOrEmpty(this.TestFacility) &&
                    string.IsNullOrEmpty(this.Comments) &&
                    string.IsNullOrEmpty(this.TestDate))
                    return true;

                return false;
            }
        }

        public bool IsSection2Hidden
        {
            get
            {
                // The numeric fields are compared as raw session values against 0, not through
                // their formatted strings. Those strings always contain a unit and so are never
                // empty. A recorded value of exactly zero is therefore treated as not entered.
                if (string.IsNullOrEmpty(this.Weather) &&
                    string.IsNullOrEmpty(this.RoadType) &&
                    this.Session.Temperature == 0 &&
                    this.Session.TrackTemperature == 0 &&
                    this.Session.Humidity == 0 &&
                    this.Session.WindSpeed == 0)
                    return true;

                return false;
            }
        }

        public bool IsSection3Hidden
        {
            get
            {
                // The axle weights are checked as raw session numbers for the same reason as in
                // section 2.
                if (string.IsNullOrEmpty(this.FrontAxleBrake) &&
                    string.IsNullOrEmpty(this.FrontAxleDiscDrum) &&
                    string.IsNullOrEmpty(this.FrontAxlePads) &&
                    string.IsNullOrEmpty(this.RearAxleBrake) &&
                    string.IsNullOrEmpty(this.RearAxleDiscDrum) &&
                    string.IsNullOrEmpty(this.RearAxlePads) &&
                    this.Session.FrontAxleWeightLaden == 0 &&
                    this.Session.FrontAxleWeightUnladen == 0 &&
                    this.Session.RearAxleWeightLaden == 0 &&
                    this.Session.RearAxleWeightUnladen == 0)
                    return true;

                return false;
            }
        }

        public bool IsSection4Hidden
        {
            get
            {
                // All ten text fields must be empty and all four raw tyre pressures must be 0 for
                // the section to be hidden.
                if (string.IsNullOrEmpty(this.FrontWheelMaterial) &&
                    string.IsNullOrEmpty(this.FrontWheelDimensions) &&
                    string.IsNullOrEmpty(this.RearWheelMaterial) &&
                    string.IsNullOrEmpty(this.RearWheelDimensions) &&
                    string.IsNullOrEmpty(this.FrontTyreMake) &&
                    string.IsNullOrEmpty(this.FrontTyreModel) &&
                    string.IsNullOrEmpty(this.RearTyreMake) &&
                    string.IsNullOrEmpty(this.RearTyreModel) &&
                    string.IsNullOrEmpty(this.FrontTyreDimensions) &&
                    string.IsNullOrEmpty(this.RearTyreDimensions) &&
                    this.Session.FrontTyrePressureUnladen == 0 &&
                    this.Session.FrontTyrePressureLaden == 0 &&
                    this.Session.RearTyrePressureUnladen == 0 &&
                    this.Session.RearTyrePressureLaden == 0)
                    return true;

                return false;
            }
        }

        public bool IsSection5Hidden
        {
            get
            {
                // Only the three ABS/ESC fields make up section 5.
                if (string.IsNullOrEmpty(this.ABSESCHardwareSoftware) &&
                    string.IsNullOrEmpty(this.ABSESCManufacturer) &&
                    string.IsNullOrEmpty(this.ABSESCModel))
                    return true;

                return false;
            }
        }

        #endregion
        
        #region Results

        // Table section

        public double MFDD
        {
            get
            {
                // The value is produced only when test is a TestResultBase with an MFDD value. It
                // is then converted to the display acceleration unit by the base's accelConverter.
                // Any other case returns 0, so a missing result shows as zero.
                if (test is TestResultBase && ((TestResultBase)test).MFDD.HasValue)
                {
                    return (double)accelConverter.Convert(System.Convert.ToDouble(((TestResultBase)test).MFDD.Value), null, null, null);
                }
                else
                {
                    return 0;
                }
            }
        }

        public double CentreLineDeviation
        {
            get
            {
                // This follows the same pattern as MFDD but uses the base's distanceConverter for
                // the display distance unit.
                if (test is TestResultBase && ((TestResultBase)test).CentreLineDeviation.HasValue)
                {
                    return (double)distanceConverter.Convert(System.Convert.ToDouble(((TestResultBase)test).CentreLineDeviation.Value), null, null, null);
                }
                else
                {
                    return 0;
                }
            }
        }
        
        public double CorrectedDistanceAtLine
        {
            get
            {
                // This reads CentreLineDeviation from the line result, not from the test result,
                // and converts it with distanceConverter. It returns 0 when the line is not a
                // LineResultBase or has no value.
                if (this.lineResult is LineResultBase && ((LineResultBase)this.lineResult).CentreLineDeviation.HasValue)
                {
                    return (double)distanceConverter.Convert(System.Convert.ToDouble(((LineResultBase)this.lineResult).CentreLineDeviation.Value), null, null, null);
                }
                else
                {
                    return 0;
                }
            }
        }
        
        // Table header 

        public string Caption_MFDDColumn
        {
            get
            {
                // Unlike the value properties, the caption properties cast test without a type
                // check. A test of another type therefore throws InvalidCastException instead of
                // falling back.
                return ((TestResultBase)test).GetColumnCaptionWithUnit("MFDD");
            }
        }

        public string Caption_AverageDecelColumn
        {
            get
            {
                // The caption is looked up under the column key "AvgAccel".
                return ((TestResultBase)test).GetColumnCaptionWithUnit("AvgAccel");
            }
        }

        public string Caption_CentreLineDeviationColumn
        {
            get
            {
                return ((TestResultBase)test).GetColumnCaptionWithUnit("CentreLineDeviation");
            }
        }
        
        // Detailed report table headings

        public string Caption_Brake { get { return Resources.Brake; } }
        public string Caption_DiscDrum { get { return Resources.DiscDrum; } }
        public string Caption_ShoesPads { get { return Resources.ShoesPads; } }
        /// <summary>
        /// The MFDD resource caption is followed by the base's AccelUnits text in parentheses.
        /// </summary>
        public string Caption_MFDDWithUnit { get { return Resources.Mfdd + " (" + AccelUnits + ")"; } }
        public string Caption_CorrectedDistanceWithUnit { get { return Resources.CorrectedDistance + " (" + DistanceUnits + ")"; } }
        public string Caption_CorrectedDistance { get { return Resources.CorrectedDistance; } }
        public string Caption_Mean { get { return Resources.Mean; } }
        public string Caption_HardwareSoftware { get { return Resources.HardwareSoftware; } }
        public string Caption_DistanceVsRun { get { return Resources.DistanceVsRun; } }
        public string Caption_DecelvsRun { get { return Resources.DecelvsRun; } }
        #endregion
    }
}
