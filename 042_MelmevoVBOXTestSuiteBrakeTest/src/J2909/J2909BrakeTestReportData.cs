using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Linq;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    /// <summary>
    /// Report row for one J2909 brake test result. Session details are read from the header on
    /// every property access, so they always reflect the header's current session data for this
    /// row's session key. Derived values (surface-corrected distance, residual-square sum) are
    /// computed on first use and cached on the row.
    /// </summary>
    public class J2909BrakeTestReportData : MultipleRunsReportDataBase
    {
        /// <summary>
        /// Typed references kept alongside the base class copies, so the J2909-specific members can
        /// be reached without casting.
        /// </summary>
        private J2909TestResult test;
        private J2909LineResult lineResult;
        private J2909BrakeTestReportHeader header;
        /// <summary>
        /// NaN means "not computed yet". A computed NaN is never cached, so it is requested again
        /// from the test on every read.
        /// </summary>
        private double surfaceCorrectedDistance = Double.NaN;
        /// <summary>
        /// Null means "not computed yet". It stays null on every row except the average footer row,
        /// where the sum is filled in on first read.
        /// </summary>
        private double? sumOfResidualSquare;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="header"></param>
        /// <param name="test"></param>
        /// <param name="line"></param>
        public J2909BrakeTestReportData(J2909BrakeTestReportHeader header, J2909TestResult test, J2909LineResult line) : base(header, test, line)
        {
            // These must be set before any property is read, because every session property goes
            // through the header and every result property goes through the test.
            this.header = header;
            this.test = test;
            this.lineResult = line;
        }

        /// <summary>
        /// Get the Vehicle Model
        /// </summary>
        public string VehicleModel { get { return this.header.GetSessiondata(this.SessionKey).VehicleModel; } }

        /// <summary>
        /// Get the Vehicle Number
        /// </summary>
        public string VehicleNumber { get { return this.header.GetSessiondata(this.SessionKey).VehicleNumber; } }

        /// <summary>
        /// Get the Vehicle Weight
        /// </summary>
        public string VehicleWeight { get { return this.header.GetSessiondata(this.SessionKey).VehicleWeight == 0 ? string.Empty : ((MassKilogram)this.header.GetSessiondata(this.SessionKey).VehicleWeight).ToString() + " " + MassUnit.Kilogram.LocalisedString(); } }

        /// <summary>
        /// Get the driver name
        /// </summary>
        public string DriverName { get { return this.header.GetSessiondata(this.SessionKey).DriverName; } }

        /// <summary>
        /// Get the Transmissions
        /// </summary>
        public string Transmission { get { return this.header.GetSessiondata(this.SessionKey).Transmission; } }

        /// <summary>
        /// Get the engine size
        /// </summary>
        public string EngineSize { get { return this.header.GetSessiondata(this.SessionKey).EngineSize; } }

        /// <summary>
        /// Get the power
        /// </summary>
        public string Power { get { return this.header.GetSessiondata(this.SessionKey).Power; } }

        /// <summary>
        /// Get the ABSESCManufacturer
        /// </summary>
        public string ABSESCManufacturer { get { return this.header.GetSessiondata(this.SessionKey).ABSESCManufacturer; } }

        /// <summary>
        /// Get the ABSESCModel
        /// </summary>
        public string ABSESCModel { get { return this.header.GetSessiondata(this.SessionKey).ABSESCModel; } }

        /// <summary>
        /// Get the ABSESCHardwareSoftware
        /// </summary>
        public string ABSESCHardwareSoftware { get { return this.header.GetSessiondata(this.SessionKey).ABSESCHardwareSoftware; } }

        /// <summary>
        /// Get the TestDate
        /// </summary>
        public string TestDate { get { return this.header.GetSessiondata(this.SessionKey).TestDate == null ? string.Empty : this.header.GetSessiondata(this.SessionKey).TestDate.Value.ToString("dd/MM/yyyy"); } }

        /// <summary>
        /// Get the Test number
        /// </summary>
        public string TestNo { get { return this.header.GetSessiondata(this.SessionKey).TestNo; } }

        /// <summary>
        /// Get the Test track
        /// </summary>
        public string TestTrack { get { return this.header.GetSessiondata(this.SessionKey).TestTrack; } }

        /// <summary>
        /// Get the Test facility
        /// </summary>
        public string TestFacility { get { return this.header.GetSessiondata(this.SessionKey).TestFacility; } }

        /// <summary>
        /// Get the Test requestor
        /// </summary>
        public string TestRequestor { get { return this.header.GetSessiondata(this.SessionKey).TestRequestor; } }

        /// <summary>
        /// Get the comments
        /// </summary>
        public string Comments { get { return this.header.GetSessiondata(this.SessionKey).Comments; } }

        /// <summary>
        /// Get the Road type
        /// </summary>
        public string RoadType { get { return this.header.GetSessiondata(this.SessionKey).RoadType; } }

        /// <summary>
        /// Get the Weather
        /// </summary>
        public string Weather { get { return this.header.GetSessiondata(this.SessionKey).Weather; } }

        /// <summary>
        /// Get the PFCAct
        /// </summary>
        public string PFCAct { get { return this.header.GetSessiondata(this.SessionKey).PFCAct == 0 ? string.Empty : this.header.GetSessiondata(this.SessionKey).PFCAct.ToString(); } }

        /// <summary>
        /// Get the PFCActCalculated
        /// </summary>
        public string PFCActCalculated { get { return double.IsNaN(this.header.GetSessiondata(this.SessionKey).PFCActCalculated) == true ? string.Empty : Math.Round(this.header.GetSessiondata(this.SessionKey).PFCActCalculated, 2).ToString(); } }

        /// <summary>
        /// Get the PFCSpec
        /// </summary>
        public string PFCSpec { get { return this.header.GetSessiondata(this.SessionKey).PFCSpec == 0 ? string.Empty : this.header.GetSessiondata(this.SessionKey).PFCSpec.ToString(); } }

        /// <summary>
        /// Get the Ambient temperature
        /// </summary>
        public string AmbientTemperature { get { return ((TemperatureDegreeC)this.header.GetSessiondata(this.SessionKey).AmbientTemperature).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString(); } }

        /// <summary>
        /// Gets the avg temperature value without the units
        /// </summary>
        public string AverageTemperatureWithoutUnits { get { return ((TemperatureDegreeC)this.AverageTemperature).ToString(); } }

        /// <summary>
        /// Get the avg temperature
        /// </summary>
        public double AverageTemperature { get { return this.header.GetSessiondata(this.SessionKey).AverageTemperature; } }

        /// <summary>
        /// Get the start temperature
        /// </summary>
        public string StartTemperature { get { return ((TemperatureDegreeC)this.header.GetSessiondata(this.SessionKey).StartTemperature).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString(); } }

        /// <summary>
        /// Get the start temperature without the units
        /// </summary>
        public string StartTemperatureWithoutUnits { get { return ((TemperatureDegreeC)this.header.GetSessiondata(this.SessionKey).StartTemperature).ToString(); } }

        /// <summary>
        /// Get the end temperature
        /// </summary>
        public string EndTemperature { get { return ((TemperatureDegreeC)this.header.GetSessiondata(this.SessionKey).EndTemperature).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString(); } }

        /// <summary>
        /// Get the end temperature without the units
        /// </summary>
        public string EndTemperatureWithoutUnits { get { return ((TemperatureDegreeC)this.header.GetSessiondata(this.SessionKey).EndTemperature).ToString(); } }

        /// <summary>
        /// Get the windspeed
        /// </summary>
        public string WindSpeed { get { return ((SpeedKilometresPerHour)this.header.GetSessiondata(this.SessionKey).WindSpeed).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString(); } }

        /// <summary>
        /// Get the Humidity
        /// </summary>
        public string Humidity { get { return this.header.GetSessiondata(this.SessionKey).Humidity.ToString() + "%"; } }

        /// <summary>
        /// Get the FrontAxleBrake
        /// </summary>
        public string FrontAxleBrake { get { return this.header.GetSessiondata(this.SessionKey).FrontAxleBrake; } }

        /// <summary>
        /// Get the FrontAxleDiscDrum
        /// </summary>
        public string FrontAxleDiscDrum { get { return this.header.GetSessiondata(this.SessionKey).FrontAxleDiscDrum; } }

        /// <summary>
        /// Get the FrontAxlePads
        /// </summary>
        public string FrontAxlePads { get { return this.header.GetSessiondata(this.SessionKey).FrontAxlePads; } }

        /// <summary>
        /// Get the Rear Axle Brake
        /// </summary>
        public string RearAxleBrake { get { return this.header.GetSessiondata(this.SessionKey).RearAxleBrake; } }

        /// <summary>
        /// Get the Rear Axle DiscDrum
        /// </summary>
        public string RearAxleDiscDrum { get { return this.header.GetSessiondata(this.SessionKey).RearAxleDiscDrum; } }

        /// <summary>
        /// Get the Rear Axle Pads
        /// </summary>
        public string RearAxlePads { get { return this.header.GetSessiondata(this.SessionKey).RearAxlePads; } }

        /// <summary>
        /// Get the FrontWheelMaterial
        /// </summary>
        public string FrontWheelMaterial { get { return this.header.GetSessiondata(this.SessionKey).FrontWheelMaterial; } }

        /// <summary>
        /// Get the Front Wheel Dimensions
        /// </summary>
        public string FrontWheelDimensions { get { return this.header.GetSessiondata(this.SessionKey).FrontWheelDimensions; } }

        /// <summary>
        /// Get the Rear Wheel Material
        /// </summary>
        public string RearWheelMaterial { get { return this.header.GetSessiondata(this.SessionKey).RearWheelMaterial; } }

        /// <summary>
        /// Get the Rear Wheel Dimensions
        /// </summary>
        public string RearWheelDimensions { get { return this.header.GetSessiondata(this.SessionKey).RearWheelDimensions; } }

        /// <summary>
        /// Get the Front Tyre Make
        /// </summary>
        public string FrontTyreMake { get { return this.header.GetSessiondata(this.SessionKey).FrontTyreMake; } }

        /// <summary>
        /// Get the Front tyre Model
        /// </summary>
        public string FrontTyreModel { get { return this.header.GetSessiondata(this.SessionKey).FrontTyreModel; } }

        /// <summary>
        /// Get the Front Tyre Dimensions
        /// </summary>
        public string FrontTyreDimensions { get { return this.header.GetSessiondata(this.SessionKey).FrontTyreDimensions; } }

        /// <summary>
        /// Get the Front Tyre Pressure
        /// </summary>
        public string FrontTyrePressure { get { return ((PressurePsi)this.header.GetSessiondata(this.SessionKey).FrontTyrePressure).ToString(); } }

        /// <summary>
        /// Get the Front Left BatchNo
        /// </summary>
        public string FrontLeftBatchNo { get { return this.header.GetSessiondata(this.SessionKey).FrontLeftBatchNo; } }

        /// <summary>
        /// Get the Front Left Serialno
        /// </summary>
        public string FrontLeftSerialNo { get { return this.header.GetSessiondata(this.SessionKey).FrontLeftSerialNo; } }

        /// <summary>
        /// Get the Front Right Batchno
        /// </summary>
        public string FrontRightBatchNo { get { return this.header.GetSessiondata(this.SessionKey).FrontRightBatchNo; } }

        /// <summary>
        /// Get the Front Right Serialno
        /// </summary>
        public string FrontRightSerialNo { get { return this.header.GetSessiondata(this.SessionKey).FrontRightSerialNo; } }

        /// <summary>
        /// Get the Rear Left BatchNo
        /// </summary>
        public string RearLeftBatchNo { get { return this.header.GetSessiondata(this.SessionKey).RearLeftBatchNo; } }

        /// <summary>
        /// Get the Rear Left Serialno
        /// </summary>
        public string RearLeftSerialNo { get { return this.header.GetSessiondata(this.SessionKey).RearLeftSerialNo; } }

        /// <summary>
        /// Get the Rear Right BatchNo
        /// </summary>
        public string RearRightBatchNo { get { return this.header.GetSessiondata(this.SessionKey).RearRightBatchNo; } }

        /// <summary>
        /// Get the Rear Right Serialno
        /// </summary>
        public string RearRightSerialNo { get { return this.header.GetSessiondata(this.SessionKey).RearRightSerialNo; } }

        /// <summary>
        /// Get the Rear Tyre Make
        /// </summary>
        public string RearTyreMake { get { return this.header.GetSessiondata(this.SessionKey).RearTyreMake; } }

        /// <summary>
        /// Rear tyre model for this row's session, passed through unchanged.
        /// </summary>
        public string RearTyreModel { get { return this.header.GetSessiondata(this.SessionKey).RearTyreModel; } }

        /// <summary>
        /// Get the Rear Tyre Dimensions
        /// </summary>
        public string RearTyreDimensions { get { return this.header.GetSessiondata(this.SessionKey).RearTyreDimensions; } }

        /// <summary>
        /// Get the Rear Tyre Pressure
        /// </summary>
        public string RearTyrePressure { get { return ((PressurePsi)this.header.GetSessiondata(this.SessionKey).RearTyrePressure).ToString(); } }

        /// <summary>
        /// Get the sum of residual square
        /// </summary>
        public double SumOfResidualSquare
        {
            // Only the average footer row carries a value. Every other row returns 0.
            get
            {
                // Computed once and then reused, so later edits to the sibling rows are not
                // reflected. An empty run set sums to 0, which is non-null, so it is cached like
                // any other result.
                if (this.IsAverageFooterRow && this.sumOfResidualSquare == null)
                {
                    // Uses the non-aggregate rows of the same session. Rows are grouped by run and
                    // the largest residue square in each run is kept, so a run with several rows
                    // counts once. For example, run 1 rows with 0.2 and 0.5 and a run 2 row with
                    // 0.3 give 0.5 + 0.3 = 0.8. The Cast requires every child row to be of this
                    // type, otherwise it throws.
                    var sumColumn = this.Header.ChildrenReportDataRowList.Cast<J2909BrakeTestReportData>()
                                                        .Where(c => c.SessionName == this.SessionName && !c.IsAggregate)
                                                        .GroupBy(d => d.Run)
                                                        .Select(f => f.Max(g => g.TanHBestFitResidueSquare));
                    // ToList runs the query once at this point, so the cached value reflects the
                    // rows as they are now.
                    this.sumOfResidualSquare = sumColumn.ToList().Sum();
                }

                // Null only occurs on rows that are not the average footer row, and those report 0
                // rather than NaN.
                return this.sumOfResidualSquare == null ? 0 : this.sumOfResidualSquare.Value;
            }
        }

        /// <summary>
        /// Get the corrected distance
        /// </summary>
        public double CorrectedDistance { get { return test.CorrectedDistance == null ? 0 : (double)distanceConverter.Convert(Convert.ToDouble(test.CorrectedDistance.Value), null, null, null); } }

        /// <summary>
        /// Gets or sets the corrected distance at 13th stop
        /// </summary>
        public string CorrectedDistanceAt13thStop { get; set; }

        /// <summary>
        /// Get the TanH Best Fit Corrected Distance
        /// </summary>
        public double TanHBestFitCorrectedDistance { get; set; }

        /// <summary>
        /// Get the residue square
        /// </summary>
        public double TanHBestFitResidueSquare { get; set; }

        /// <summary>
        /// Get the corrected distance
        /// </summary>
        public double SurfaceCorrectedDistance
        {
            // The raw value is cached in source units and converted on every read, so a change to
            // the distance display units takes effect without recomputing.
            get
            {
                if (double.IsNaN(this.surfaceCorrectedDistance) == true)
                {
                    // Only a non-NaN result stays cached. When no surface correction exists, this
                    // call is repeated on every access, including each HasSurfaceCorrection and
                    // ChartTitle read.
                    this.surfaceCorrectedDistance = this.test.GetSurfaceCorrectedDistance();
                }

                // NaN skips the converter and is returned as it is, so callers can test it for "no
                // surface correction".
                return double.IsNaN(this.surfaceCorrectedDistance) == false ? (double)distanceConverter.Convert(Convert.ToDouble(this.surfaceCorrectedDistance), null, null, null) : this.surfaceCorrectedDistance;
            }
        }

        /// <summary>
        /// Whether a surface corrected distance is available
        /// </summary>
        public int HasSurfaceCorrection { get { return double.IsNaN(this.SurfaceCorrectedDistance) == false ? 1 : 0 ; } }

        /// <summary>
        /// Gets whether the row is Avg footer row
        /// </summary>
        public bool IsAverageFooterRow { get { return this.test.IsAverageFooterRow; } }

        /// <summary>
        /// Gets whether the row is Max footer row
        /// </summary>
        public bool IsMaxFooterRow { get { return this.test.IsMaxFooterRow; } }

        /// <summary>
        /// Gets whether the row is Min footer row
        /// </summary>
        public bool IsMinFooterRow { get { return this.test.IsMinFooterRow; } }

        /// <summary>
        /// Gets whether the row is StdDev footer row
        /// </summary>
        public bool IsStdDevFooterRow { get { return this.test.IsStdDevFooterRow; } }

        /// <summary>
        /// Get the brake force at
        /// </summary>
        public double BrakeForceAt { get { return Convert.ToDouble(this.test.GetPropertyValueForDynamicColumn(nameof(this.BrakeForceAt))); } }

        /// <summary>
        /// Gets the brake rate
        /// </summary>
        public string BrakeRate { get { return (string)this.test.GetPropertyValueForDynamicColumn(nameof(this.BrakeRate)); } }

        /// <summary>
        /// Get the TemperatureCheck
        /// </summary>
        public string TemperatureCheck { get { return this.test.Temperature; } }

        /// <summary>
        /// Get whether Section1 is hidden
        /// </summary>
        public bool IsSection1Hidden
        {
            // Hidden only when every listed field is null or empty. Test number, requestor and
            // vehicle weight are not part of this check, so they alone do not keep the section
            // visible.
            get
            {
                // TestDate is already an empty string when no date is set, so a missing date
                // counts as empty here.
                return string.IsNullOrEmpty(this.VehicleModel) &&
                       string.IsNullOrEmpty(this.VehicleNumber) &&
                       string.IsNullOrEmpty(this.Transmission) &&
                       string.IsNullOrEmpty(this.EngineSize) &&
                       string.IsNullOrEmpty(this.Power) &&
                       string.IsNullOrEmpty(this.DriverName) &&
                       string.IsNullOrEmpty(this.TestTrack) &&
                       string.IsNullOrEmpty(this.TestFacility) &&
                       string.IsNullOrEmpty(this.Comments) &&
                       string.IsNullOrEmpty(this.TestDate);
            }
        }

        /// <summary>
        /// Get whether section2 is hidden
        /// </summary>
        public bool IsSection2Hidden
        {
            // Hidden only when the text fields are empty and every numeric reading is exactly
            // zero.
            get
            {
                // The numeric readings are checked raw instead of through their display
                // properties, because those always add a unit or "%" and would never be empty. As
                // a result, a genuine reading of zero, such as 0 degrees or 0% humidity, counts as
                // absent.
                return string.IsNullOrEmpty(this.Weather) &&
                string.IsNullOrEmpty(this.RoadType) &&
                this.header.GetSessiondata(this.SessionKey).StartTemperature == 0 &&
                this.header.GetSessiondata(this.SessionKey).EndTemperature == 0 &&
                this.header.GetSessiondata(this.SessionKey).AmbientTemperature == 0 &&
                this.header.GetSessiondata(this.SessionKey).Humidity == 0 &&
                this.header.GetSessiondata(this.SessionKey).WindSpeed == 0 &&
                this.header.GetSessiondata(this.SessionKey).PFCAct == 0 &&
                this.header.GetSessiondata(this.SessionKey).PFCSpec == 0;
            }
        }

        /// <summary>
        /// Get whether section3 is hidden
        /// </summary>
        public bool IsSection3Hidden
        {
            // Hidden only when all six front and rear axle brake fields are null or empty.
            get
            {
                return string.IsNullOrEmpty(this.FrontAxleBrake) &&
                string.IsNullOrEmpty(this.FrontAxleDiscDrum) &&
                string.IsNullOrEmpty(this.FrontAxlePads) &&
                string.IsNullOrEmpty(this.RearAxleBrake) &&
                string.IsNullOrEmpty(this.RearAxleDiscDrum) &&
                string.IsNullOrEmpty(this.RearAxlePads);
            }
        }

        /// <summary>
        /// Get whether section4 is hidden
        /// </summary>
        public bool IsSection4Hidden
        {
            // Hidden only when all wheel and tyre text fields are empty and both tyre pressures
            // are zero.
            get
            {
                // Pressures are compared raw because their formatted strings are never empty. A
                // pressure of exactly 0 is treated as not entered.
                return string.IsNullOrEmpty(this.FrontWheelMaterial) &&
                string.IsNullOrEmpty(this.FrontWheelDimensions) &&
                string.IsNullOrEmpty(this.RearWheelMaterial) &&
                string.IsNullOrEmpty(this.RearWheelDimensions) &&
                string.IsNullOrEmpty(this.FrontTyreMake) &&
                string.IsNullOrEmpty(this.FrontTyreModel) &&
                string.IsNullOrEmpty(this.RearTyreMake) &&
                string.IsNullOrEmpty(this.RearTyreModel) &&
                string.IsNullOrEmpty(this.FrontTyreDimensions) &&
                string.IsNullOrEmpty(this.RearTyreDimensions) &&
                this.header.GetSessiondata(this.SessionKey).FrontTyrePressure == 0 &&
                this.header.GetSessiondata(this.SessionKey).RearTyrePressure == 0;
            }
        }

        /// <summary>
        /// Get whether section5 is hidden
        /// </summary>
        public bool IsSection5Hidden
        {
            // Hidden only when all three ABS/ESC fields are null or empty.
            get
            {
                return string.IsNullOrEmpty(this.ABSESCHardwareSoftware) &&
                string.IsNullOrEmpty(this.ABSESCManufacturer) &&
                string.IsNullOrEmpty(this.ABSESCModel);
            }
        }

        /// <summary>
        /// Get the column caption
        /// </summary>
        public string Caption_CorrectedDistanceColumn { get { return this.test.GetColumnCaptionWithUnit(nameof(this.CorrectedDistance)); } }

        /// <summary>
        /// Get the caption for BrakeForceAt column
        /// </summary>
        public string Caption_BrakeForceAtColumn { get { return this.test.GetColumnCaptionWithUnit(nameof(this.BrakeForceAt)); } }

        /// <summary>
        /// Gets the chart title
        /// </summary>
        public string ChartTitle { get { return HasSurfaceCorrection > 0 ? Properties.Resources.Report_ChartTitle_Surface_SpeedCorStoppingDist : Properties.Resources.Report_ChartTitle_SpeedCorStoppingDist; } }

        /// <summary>
        /// Caption for Average distance
        /// </summary>
        public string Caption_AverageDistance { get { return Properties.Resources.AverageDistance + " (" + this.DistanceUnits + ")"; } }

        /// <summary>
        /// Caption for Start track temperature
        /// </summary>
        public string Caption_StartTrackTemp { get { return Properties.Resources.StartTemperature + " (" + this.TempUnits + ")"; } }

        /// <summary>
        /// Caption for end track temperature
        /// </summary>
        public string Caption_EndTrackTemp { get { return Properties.Resources.EndTemperature + " (" + this.TempUnits + ")"; } }

        /// <summary>
        /// Caption for Stopping distance At 13 column
        /// </summary>
        public string Caption_StoppingDistAt13 { get { return Properties.Resources.StoppingDistAt13 + " (" + this.DistanceUnits + ")"; } }

        /// <summary>
        /// Caption for sum of residual square
        /// </summary>
        public string Caption_SumOfResSq { get { return Properties.Resources.SumOfResSq; } }

        /// <summary>
        /// Caption for Brake
        /// </summary>
        public string Caption_Brake { get { return Properties.Resources.Brake; } }

        /// <summary>
        /// Caption for Disc Drum
        /// </summary>
        public string Caption_DiscDrum { get { return Properties.Resources.DiscDrum; } }

        /// <summary>
        /// Caption for Pads
        /// </summary>
        public string Caption_Pads { get { return Properties.Resources.Pads; } }

        /// <summary>
        /// Caption for Hard ware software
        /// </summary>
        public string Caption_HardwareSoftware { get { return Properties.Resources.HardwareSoftware; } }

        /// <summary>
        /// Caption for Serial No
        /// </summary>
        public string Caption_SerialNo { get { return Properties.Resources.SerialNo; } }

        /// <summary>
        /// Caption for Batch No
        /// </summary>
        public string Caption_BatchNo { get { return Properties.Resources.BatchNo; } }

        /// <summary>
        /// Caption for BrakeForce
        /// </summary>
        public string Caption_BrakeForce { get { return Properties.Resources.BrakeForce; } }

        /// <summary>
        /// Caption for spd cor distance
        /// </summary>
        public string Caption_SpdCorDist { get { return Properties.Resources.SpdCorDist + " (" + this.DistanceUnits + ")"; } }

        /// <summary>
        /// Caption for Sur. Spd Cor.  Dist..
        /// </summary>
        public string Caption_SurSpdCorDist { get { return Properties.Resources.SurSpdCorDist + " (" + this.DistanceUnits + ")"; } }

        /// <summary>
        /// Caption for Tanh cor distance
        /// </summary>
        public string Caption_TanHCorDist { get { return Properties.Resources.TanHCorDist + " (" + this.DistanceUnits + ")"; } }

        /// <summary>
        /// Caption for reside square
        /// </summary>
        public string Caption_ResidualSquare { get { return Properties.Resources.ResidualSquare; } }

        /// <summary>
        /// Caption for Distance Vs Run
        /// </summary>
        public string Caption_DistanceVsRun { get { return Properties.Resources.DistanceVsRun; } }

        /// <summary>
        /// Caption of Decel vs Run
        /// </summary>
        public string Caption_DecelvsRun { get { return Properties.Resources.DecelvsRun; } }
    }
}
