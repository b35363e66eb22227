namespace Melmevo.VBOXTestSuite.R139Test
{
    using Melmevo.DataSource;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using VBOXTestSuite.PluginBase;
    using Melmevo.Core;
    using Melmevo.VBOXTestSuite.R139Test.Properties;
    using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;

    /// <summary>
    /// Defines the <see cref="R139ReportDataBase" />
    /// </summary>
    public abstract class R139ReportDataBase : MultipleRunsReportDataBase<R139SessionData, R139Settings, R139TestResult, R139LineResult>
    {
        /// <summary>
        /// Defines the test
        /// </summary>
        private readonly R139TestResult test;

        /// <summary>
        /// Defines the lineResult
        /// </summary>
        private readonly R139LineResult lineResult;

        /// <summary>
        /// Defines the header
        /// </summary>
        private readonly ReportHeaderBase header;

        /// <summary>
        /// Initializes a new instance of the <see cref="R139ReportDataBase"/> class.
        /// </summary>
        /// <param name="header">The header<see cref="ReportHeaderBase"/></param>
        /// <param name="test">The test<see cref="R139TestResult"/></param>
        /// <param name="line">The line<see cref="R139LineResult"/></param>
        public R139ReportDataBase(ReportHeaderBase header, R139TestResult test, R139LineResult line)
            : base((ReportHeaderBase<R139SessionData, R139Settings>)header, test, line)
        {
            // The base constructor casts the header to ReportHeaderBase<R139SessionData,
            // R139Settings> before these assignments run. A header of any other type fails there,
            // so these fields are set only for a header the base accepted.
            this.header = header;
            this.test = test;
            this.lineResult = line;
        }

        /// <summary>
        /// Gets the Vehicle Model
        /// </summary>
        public string VehicleModel
       {
            get
            {
                return this.Session.VehicleModel;
            }
        }

        /// <summary>
        /// Gets the Vehicle Number
        /// </summary>
        public string VehicleNumber
        {
            get
            {
                return this.Session.VehicleNumber;
            }
        }

        /// <summary>
        /// Gets the DriverName
        /// </summary>
        public string DriverName
        {
            get
            {
                return this.Session.DriverName;
            }
        }
        /// <summary>
        /// Gets the Transmission
        /// </summary>
        public string Transmission
        {
            get
            {
                return this.Session.Transmission;
            }
        }

        /// <summary>
        /// Gets the EngineSize
        /// </summary>
        public string EngineSize
        {
            get
            {
                return this.Session.EngineSize;
            }
        }

        /// <summary>
        /// Gets the Power
        /// </summary>
        public string Power
        {
            get
            {
                return this.Session.Power;
            }
        }

        /// <summary>
        /// Gets the ABSESCManufacturer
        /// </summary>
        public string ABSESCManufacturer
        {
            get
            {
                return this.Session.ABSESCManufacturer;
            }
        }

        /// <summary>
        /// Gets the ABSESCModel
        /// </summary>
        public string ABSESCModel
        {
            get
            {
                return this.Session.ABSESCModel;
            }
        }

        /// <summary>
        /// Gets the ABSESCHardwareSoftware
        /// </summary>
        public string ABSESCHardwareSoftware
        {
            get
            {
                return this.Session.ABSESCHardwareSoftware;
            }
        }

        /// <summary>
        /// Gets the TestDate
        /// </summary>
        public string TestDate
        {
            get
            {
                if (!this.Session.TestDate.HasValue)
                {
                    return string.Empty;
                }
                else
                {
                    // This returns an empty string when no date is set, so IsSection1Hidden can
                    // treat a missing date like any other blank text field. In a .NET custom
                    // format, "/" is replaced by the current culture's date separator, so the
                    // separator can differ between machines.
                    return this.Session.TestDate.Value.ToString("dd/MM/yyyy");
                }
            }
        }

        /// <summary>
        /// Gets the TestTrack
        /// </summary>
        public string TestTrack
        {
            get
            {
                return this.Session.TestTrack;
            }
        }

        /// <summary>
        /// Gets the TestFacility
        /// </summary>
        public string TestFacility
        {
            get
            {
                return this.Session.TestFacility;
            }
        }

        /// <summary>
        /// Gets the Comments
        /// </summary>
        public string Comments
        {
            get
            {
                return this.Session.Comments;
            }
        }

        /// <summary>
        /// Gets the RoadType
        /// </summary>
        public string RoadType
        {
            get
            {
                return this.Session.RoadType;
            }
        }

        /// <summary>
        /// Gets the Weather
        /// </summary>
        public string Weather
        {
            get
            {
                return this.Session.Weather;
            }
        }

        /// <summary>
        /// Gets the TrackTemperature
        /// </summary>
        public string TrackTemperature
        {
            get
            {
                // The result always has at least the unit label, so it is never empty. For that
                // reason IsSection2Hidden tests the raw session number against zero rather than
                // this string.
                return ((TemperatureDegreeC)this.Session.TrackTemperature).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString();
            }
        }

        /// <summary>
        /// Gets the Temperature
        /// </summary>
        public string Temperature
        {
            get
            {
                // This uses the same conversion and unit label as TrackTemperature. Because the
                // text is never empty, the hide check again reads Session.Temperature directly.
                return ((TemperatureDegreeC)this.Session.Temperature).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString();
            }
        }

        /// <summary>
        /// Gets the WindSpeed
        /// </summary>
        public string WindSpeed
        {
            get
            {
                // The stored value is cast as kilometres per hour before formatting, and the
                // user's speed unit label is appended. A stored 0 still produces text, so
                // IsSection2Hidden uses the raw value.
                return ((SpeedKilometresPerHour)this.Session.WindSpeed).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString();
            }
        }

        /// <summary>
        /// Gets the Humidity
        /// </summary>
        public string Humidity
        {
            get
            {
                // Humidity is printed as stored, with no unit conversion and no rounding beyond
                // the default double formatting. For example, a stored 45.5 gives "45.5%", and an
                // unset value gives "0%".
                return this.Session.Humidity + "%";
            }
        }

        /// <summary>
        /// Gets the FrontAxleBrake
        /// </summary>
        public string FrontAxleBrake
        {
            get
            {
                return this.Session.FrontAxleBrake;
            }
        }

        /// <summary>
        /// Gets the FrontAxleDiscDrum
        /// </summary>
        public string FrontAxleDiscDrum
        {
            get
            {
                return this.Session.FrontAxleDiscDrum;
            }
        }

        /// <summary>
        /// Gets the FrontAxlePads
        /// </summary>
        public string FrontAxlePads
        {
            get
            {
                return this.Session.FrontAxlePads;
            }
        }

        /// <summary>
        /// Gets the RearAxleBrake
        /// </summary>
        public string RearAxleBrake
        {
            get
            {
                return this.Session.RearAxleBrake;
            }
        }

        /// <summary>
        /// Gets the RearAxleDiscDrum
        /// </summary>
        public string RearAxleDiscDrum
        {
            get
            {
                return this.Session.RearAxleDiscDrum;
            }
        }

        /// <summary>
        /// Gets the RearAxlePads
        /// </summary>
        public string RearAxlePads
        {
            get
            {
                return this.Session.RearAxlePads;
            }
        }

        /// <summary>
        /// Gets the FrontAxleWeightLaden
        /// </summary>
        public string FrontAxleWeightLaden
        {
            get
            {
                // The stored value is cast as kilograms and no unit label is appended here, unlike
                // temperature and speed. IsSection3Hidden compares the raw session weight to zero
                // because this text is never empty.
                return ((MassKilogram)this.Session.FrontAxleWeightLaden).ToString();
            }
        }

        /// <summary>
        /// Gets the FrontAxleWeightUnladen
        /// </summary>
        public string FrontAxleWeightUnladen
        {
            get
            {
                // This formats the same way as FrontAxleWeightLaden, so the same hide rule
                // applies.
                return ((MassKilogram)this.Session.FrontAxleWeightUnladen).ToString();
            }
        }

        /// <summary>
        /// Gets the RearAxleWeightLaden
        /// </summary>
        public string RearAxleWeightLaden
        {
            get
            {
                // This formats the same way as FrontAxleWeightLaden, so the same hide rule
                // applies.
                return ((MassKilogram)this.Session.RearAxleWeightLaden).ToString();
            }
        }

        /// <summary>
        /// Gets the RearAxleWeightUnladen
        /// </summary>
        public string RearAxleWeightUnladen
        {
            get
            {
                // This formats the same way as FrontAxleWeightLaden, so the same hide rule
                // applies.
                return ((MassKilogram)this.Session.RearAxleWeightUnladen).ToString();
            }
        }

        /// <summary>
        /// Gets the FrontWheelMaterial
        /// </summary>
        public string FrontWheelMaterial
        {
            get
            {
                return this.Session.FrontWheelMaterial;
            }
        }

        /// <summary>
        /// Gets the FrontWheelDimensions
        /// </summary>
        public string FrontWheelDimensions
        {
            get
            {
                return this.Session.FrontWheelDimensions;
            }
        }

        /// <summary>
        /// Gets the RearWheelMaterial
        /// </summary>
        public string RearWheelMaterial
        {
            get
            {
                return this.Session.RearWheelMaterial;
            }
        }

        /// <summary>
        /// Gets the RearWheelDimensions
        /// </summary>
        public string RearWheelDimensions
        {
            get
            {
                return this.Session.RearWheelDimensions;
            }
        }

        /// <summary>
        /// Gets the FrontTyreMake
        /// </summary>
        public string FrontTyreMake
        {
            get
            {
                return this.Session.FrontTyreMake;
            }
        }

        /// <summary>
        /// Gets the FrontTyreModel
        /// </summary>
        public string FrontTyreModel
        {
            get
            {
                return this.Session.FrontTyreModel;
            }
        }

        /// <summary>
        /// Gets the FrontTyreDimensions
        /// </summary>
        public string FrontTyreDimensions
        {
            get
            {
                return this.Session.FrontTyreDimensions;
            }
        }

        /// <summary>
        /// Gets the FrontTyrePressureLaden
        /// </summary>
        public string FrontTyrePressureLaden
        {
            get
            {
                // The stored value is cast as psi and no unit label is appended. IsSection4Hidden
                // compares the raw pressure to zero, because this string is always non-empty.
                return ((PressurePsi)this.Session.FrontTyrePressureLaden).ToString();
            }
        }

        /// <summary>
        /// Gets the FrontTyrePressureUnLaden
        /// </summary>
        public string FrontTyrePressureUnLaden
        {
            get
            {
                // The property name uses "UnLaden" but reads Session.FrontTyrePressureUnladen. A
                // binding must use the name exactly as written here.
                return ((PressurePsi)this.Session.FrontTyrePressureUnladen).ToString();
            }
        }
        /// <summary>
        /// Gets the RearTyreMake
        /// </summary>
        public string RearTyreMake
        {
            get
            {
                return this.Session.RearTyreMake;
            }
        }

        /// <summary>
        /// Gets the RearTyreModel
        /// </summary>
        public string RearTyreModel
        {
            get
            {
                return this.Session.RearTyreModel;
            }
        }

        /// <summary>
        /// Gets the RearTyreDimensions
        /// </summary>
        public string RearTyreDimensions
        {
            get
            {
                return this.Session.RearTyreDimensions;
            }
        }

        /// <summary>
        /// Gets the RearTyrePressureLaden
        /// </summary>
        public string RearTyrePressureLaden
        {
            get
            {
                // This is formatted like FrontTyrePressureLaden, and the raw value is what
                // IsSection4Hidden checks.
                return ((PressurePsi)this.Session.RearTyrePressureLaden).ToString();
            }
        }

        /// <summary>
        /// Gets the RearTyrePressureUnLaden
        /// </summary>
        public string RearTyrePressureUnLaden
        {
            get
            {
                // The property name uses "UnLaden" but reads Session.RearTyrePressureUnladen. A
                // binding must use the name exactly as written here.
                return ((PressurePsi)this.Session.RearTyrePressureUnladen).ToString();
            }
        }
        /// <summary>
        /// Gets a value indicating whether Is Section 1 Hidden
        /// </summary>
        public bool IsSection1Hidden
        {
            get
            {
                // The section is hidden only when every listed field is null or empty, so one
                // non-blank field shows the whole section. A new field added to this section must
                // also be added here, or a section holding only that field would stay hidden.
                return string.IsNullOrEmpty(this.VehicleModel)
                    && string.IsNullOrEmpty(this.VehicleNumber)
                    && string.IsNullOrEmpty(this.Transmission)
                    && string.IsNullOrEmpty(this.EngineSize)
                    && string.IsNullOrEmpty(this.Power)
                    && string.IsNullOrEmpty(this.DriverName)
                    && string.IsNullOrEmpty(this.TestTrack)
                    && string.IsNullOrEmpty(this.TestFacility)
                    && string.IsNullOrEmpty(this.Comments)
                    && string.IsNullOrEmpty(this.TestDate);
            }
        }

        /// <summary>
        /// Gets a value indicating whether Is Section 2 Hidden
        /// </summary>
        public bool IsSection2Hidden
        {
            get
            {
                // A numeric value of exactly 0 counts as not entered. A session that records 0 °C
                // with every other weather field blank is therefore hidden, the same as one with
                // no weather data at all.
                return string.IsNullOrEmpty(this.Weather)
                    && string.IsNullOrEmpty(this.RoadType)
                    && this.Session.Temperature == 0
                    && this.Session.TrackTemperature == 0
                    && this.Session.Humidity == 0
                    && this.Session.WindSpeed == 0;
            }
        }
        /// <summary>
        /// Gets a value indicating whether Is Section 3 Hidden
        /// </summary>
        public bool IsSection3Hidden
        {
            get
            {
                // Text fields count as empty when null or "", and axle weights count as empty only
                // at exactly 0. A weight of 0.001 shows the section.
                return  
                             string.IsNullOrEmpty(this.FrontAxleBrake)
                            && string.IsNullOrEmpty(this.FrontAxleDiscDrum)
                            && string.IsNullOrEmpty(this.FrontAxlePads)
                            && string.IsNullOrEmpty(this.RearAxleBrake)
                            && string.IsNullOrEmpty(this.RearAxleDiscDrum)
                            && string.IsNullOrEmpty(this.RearAxlePads)
                            && this.Session.FrontAxleWeightLaden == 0
                            && this.Session.FrontAxleWeightUnladen == 0
                            && this.Session.RearAxleWeightLaden == 0
                            && this.Session.RearAxleWeightUnladen == 0;
            }
        }
        /// <summary>
        /// Gets a value indicating whether Is Section 4 Hidden
        /// </summary>
        public bool IsSection4Hidden
        {
            get
            {
                // All ten text fields must be blank and all four tyre pressures exactly 0 for the
                // section to hide. A single pressure entered on any tyre shows the whole section.
                return string.IsNullOrEmpty(this.FrontWheelMaterial)
                        && string.IsNullOrEmpty(this.FrontWheelDimensions)
                        && string.IsNullOrEmpty(this.RearWheelMaterial)
                        && string.IsNullOrEmpty(this.RearWheelDimensions)
                        && string.IsNullOrEmpty(this.FrontTyreMake)
                        && string.IsNullOrEmpty(this.FrontTyreModel)
                        && string.IsNullOrEmpty(this.RearTyreMake)
                        && string.IsNullOrEmpty(this.RearTyreModel)
                        && string.IsNullOrEmpty(this.FrontTyreDimensions)
                        && string.IsNullOrEmpty(this.RearTyreDimensions)
                        && this.Session.FrontTyrePressureUnladen == 0
                        && this.Session.FrontTyrePressureLaden == 0
                        && this.Session.RearTyrePressureUnladen == 0
                        && this.Session.RearTyrePressureLaden == 0;
            }
        }
        /// <summary>
        /// Gets a value indicating whether Is Section 5 Hidden
        /// </summary>
        public bool IsSection5Hidden
        {
            get
            {
                // The section is hidden only when all three ABS/ESC text fields are null or empty.
                return string.IsNullOrEmpty(this.ABSESCHardwareSoftware)
                    && string.IsNullOrEmpty(this.ABSESCManufacturer)
                    && string.IsNullOrEmpty(this.ABSESCModel);
            }
        }

        /// <summary>
        /// Gets Calculations Caption
        /// </summary>
        public string Caption_Calculations
        {
            get
            {
                return Resources.Calculations;
            }
        }
        /// <summary>
        /// Gets Calculation 1 X Axis Caption
        /// </summary>
        public string Caption_Calculation1XAxis
        {
            get
            {
                // Both calculation charts take their X-axis caption from the StartOn setting, so
                // changing that setting relabels both charts at once.
                return Settings.StartOn.Caption;
            }
        }
        /// <summary>
        /// Gets Calculation 1 Y Axis Caption
        /// </summary>
        public string Caption_Calculation1YAxis
        {
            get
            {
                // The Y-axis label carries the user's acceleration unit. This keeps it consistent
                // with the converted summary values, which use the same unit setting.
                return "Decel (" + FormatOptions.Instance.Acceleration.Units.LocalisedString() + ")";
            }
        }
        /// <summary>
        /// Gets Calculation 2 X Axis Caption
        /// </summary>
        public string Caption_Calculation2XAxis
        {
            get
            {
                return Settings.StartOn.Caption;
            }
        }
        /// <summary>
        /// Gets Calculation 2 Y Axis Caption
        /// </summary>
        public string Caption_Calculation2YAxis
        {
            get
            {
                // The prefix comes from the shared plugin resources, while the rest of the caption
                // is fixed English text plus the unit label.
                return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Avg + " Decel (" + FormatOptions.Instance.Acceleration.Units.LocalisedString() + ")";
            }
        }
        /// <summary>
        /// Gets Reference Test X Axis Caption
        /// </summary>
        public string Caption_ReferenceTestXAxis
        {
            get
            {
                // The reference-test X axis is always elapsed time in seconds. It does not follow
                // the StartOn setting that the calculation charts use.
                return DataSource.Resources.ElapsedTime + " (s)";
            }
        }
        /// <summary>
        /// Gets Brake Caption
        /// </summary>
        public string Caption_Brake
        {
            get
            {
                return Resources.Brake;
            }
        }
        /// <summary>
        /// Gets Disc Drum Caption
        /// </summary>
        public string Caption_DiscDrum
        {
            get
            {
                return Resources.DiscDrum;
            }
        }
        /// <summary>
        /// Gets Shoes Pads Caption
        /// </summary>
        public string Caption_ShoesPads
        {
            get
            {
                return Resources.ShoesPads;
            }
        }
        /// <summary>
        /// Gets Reference Test Caption
        /// </summary>
        public string Caption_ReferenceTest
        {
            get
            {
                return Resources.ReferenceTest;
            }
        }
        /// <summary>
        /// Gets Assesment Test Caption
        /// </summary>
        public string Caption_AssesmentTest
        {
            get
            {
                return Resources.AssesmentTest;
            }
        }
        /// <summary>
        /// Gets PassFail Caption
        /// </summary>
        public string Caption_PassFail
        {
            get
            {
                return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.PassFail;
            }
        }
        /// <summary>
        /// Gets AMax
        /// </summary>
        public string AMax
        {
            get
            {
                // When the dynamic column yields null, or is absent in a way that returns null,
                // the report shows "--" instead of an empty cell. The value is rendered through
                // its own ToString, so no unit label is added here.
                return this.TestResult.GetPropertyValueForDynamicColumn("amax")?.ToString() ?? "--";
            }
        }
        /// <summary>
        /// Gets AMax 90
        /// </summary>
        public string AMax90
        {
            get
            {
                // Missing values fall back to "--" in the same way as AMax.
                return this.TestResult.GetPropertyValueForDynamicColumn("amax90")?.ToString()??"--";
            }
        }
        /// <summary>
        /// Gets AAbs
        /// </summary>
        public string AAbs
        {
            get
            {
                // Missing values fall back to "--" in the same way as AMax.
                return this.TestResult.GetPropertyValueForDynamicColumn("aabs")?.ToString() ?? "--"; 
            }
        }

        public bool HasTestSummary
        {
            get
            {
                // Only aABS is checked here, yet every TestSummary_ property below reads .Value on
                // its own nullable. Reading any of them throws InvalidOperationException when its
                // particular value is null, so they are readable only when HasTestSummary is true
                // and the other summary values have also been set.
                return Session.aABS.HasValue;
            }
        }

        /// <summary>
        /// Gets Test Summary aABS
        /// </summary>
        public double TestSummary_aABS
        {
            get
            {
                // The value is converted from the stored AccelerationG into the user's
                // acceleration unit, and the false argument is passed through unchanged. The
                // result is a double, so formatting is left to the binding.
                return CommonFunctions.Instance.ConvertToUserUnit(Session.aABS.Value, ParameterUnitType.Acceleration, false);
            }
        }

        /// <summary>
        /// Gets Test Summary aMAX
        /// </summary>
        public double TestSummary_aMAX
        {
            get
            {
                // This is converted in the same way as aABS and has the same precondition:
                // Session.aMax must hold a value.
                return CommonFunctions.Instance.ConvertToUserUnit(Session.aMax.Value, ParameterUnitType.Acceleration, false);
            }
        }

        /// <summary>
        /// Gets Test Summary aBAS
        /// </summary>
        public double TestSummary_aBAS
        {
            get
            {
                // This is converted in the same way as aABS and has the same precondition:
                // Session.aBAS must hold a value.
                return CommonFunctions.Instance.ConvertToUserUnit(Session.aBAS.Value, ParameterUnitType.Acceleration, false);
            }
        }

        /// <summary>
        /// Gets Test Summary FABs
        /// </summary>
        public double TestSummary_FABs
        {
            get
            {
                // fABS is a DataWithoutUnit and is returned as is, with no unit conversion, unlike
                // the acceleration summaries.
                return Session.fABS.Value;
            }
        }

        /// <summary>
        /// Gets Test Summary FABs lower
        /// </summary>
        public double TestSummary_FABsLower
        {
            get
            {
                // This has no unit conversion, and Session.fABSLower must hold a value or the read
                // throws.
                return Session.fABSLower.Value;
            }
        }

        /// <summary>
        /// Gets Test Summary FABs upper
        /// </summary>
        public double TestSummary_FABsUpper
        {
            get
            {
                // This has no unit conversion, and Session.fABSUpper must hold a value or the read
                // throws.
                return Session.fABSUpper.Value;
            }
        }

        /// <summary>
        /// Gets PassFail
        /// </summary>
        public string PassFail
        {
            get
            {
                // A null verdict is shown as "--", so a missing pass/fail never leaves a blank
                // cell.
                return this.TestResult.GetPropertyValueForDynamicColumn("passfail")?.ToString() ?? "--";
            }
        }

    }
}
