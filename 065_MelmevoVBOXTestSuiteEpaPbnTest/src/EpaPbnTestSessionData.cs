/*
 * Holds the editable description of one test session (vehicle, engine, tyres, wheels, track and
 * weather) as properties that raise a change notice through OnPropertyChanged, and skip it when
 * the new value matches the stored one. Engine capacity and rated engine speed feed two derived
 * values, exit and entrance RPM. Setting either input recomputes exit first and then entrance,
 * because the entrance formula reads the exit value. Both derived values are also filled lazily on
 * their first read. Validate gates saving, test runs and report runs on the front and rear offsets
 * alone.
 */
namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Melmevo.Core;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;

    using Properties;

    /// <summary>
    /// Session data for an EPA PBN test.
    /// </summary>
    public class EpaPbnTestSessionData : SessionDataBase
    {
        #region Fields

        /// <summary>
        /// Backing stores for the properties below; every write to them happens inside a property
        /// accessor, and each such write is followed by a change notice for that property.
        /// </summary>
        private string testTrack;
        private string testFacility;
        private string comments;
        private string weather;
        private double temperature;
        private double trackTemperature;
        private double humidity;
        /// <summary>
        /// WindSpeed starts at 5.0, so a new session reports 5 before anyone sets it; every other
        /// numeric field starts at its type's default of zero.
        /// </summary>
        private double windSpeed = 5.0;
        private double backgroundNoise;
        private double power;
        private string vehicleModel;
        private double frontOffset;
        private double rearOffset;
        private double kerbMass;
        private string driverName;
        private string frontTyreMake;
        private string rearTyreMake;
        private string frontTyreDimensions;
        private string rearTyreDimensions;
        private string frontTyreModel;
        private string rearTyreModel;
        private double frontTyrePressure;
        private double rearTyrePressure;
        private string frontWheelDimensions;
        private string rearWheelDimensions;
        private string vehicleNumber;
        private string engineModel;
        private string engineNumber;
        private string engineCapacity;
        private int idleRpm;
        private int ratedEngineRpm;
        private string exhaustModel;
        /// <summary>
        /// Nullable caches for the derived RPM values, where null means not yet computed. Once
        /// filled they never return to null, since both calculations return a plain double, and
        /// they change again only when EngineCapacity or RatedEngineRpm is set.
        /// </summary>
        private double? exitRpm;
        private double? entranceRpm;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EpaPbnTestSessionData"/> class.
        /// </summary>
        public EpaPbnTestSessionData()
        {
        }

        #endregion

        /// <summary>
        /// String properties compare with the static string.Equals, an ordinal comparison that also
        /// treats two nulls as equal, so assigning the same text, or null over null, returns early
        /// without a notice.
        /// </summary>
        [SessionData(false)]
        public string VehicleModel
        {
            get => this.vehicleModel;

            set
            {
                if (string.Equals(this.vehicleModel, value))
                {
                    return;
                }

                this.vehicleModel = value;
                this.OnPropertyChanged(nameof(VehicleModel));
            }
        }

        [SessionData(false)]
        public string VehicleNumber
        {
            get => this.vehicleNumber;

            set
            {
                if (string.Equals(this.vehicleNumber, value))
                {
                    return;
                }

                this.vehicleNumber = value;
                this.OnPropertyChanged(nameof(VehicleNumber));
            }
        }

        [SessionData(false)]
        public string DriverName
        {
            get => this.driverName;

            set
            {
                if (string.Equals(this.driverName, value))
                {
                    return;
                }

                this.driverName = value;
                this.OnPropertyChanged(nameof(DriverName));
            }
        }

        [SessionData(false)]
        public string EngineModel
        {
            get => this.engineModel;

            set
            {
                if (string.Equals(this.engineModel, value))
                {
                    return;
                }

                this.engineModel = value;
                this.OnPropertyChanged(nameof(EngineModel));
            }
        }

        [SessionData(false)]
        public string EngineNumber
        {
            get => this.engineNumber;

            set
            {
                if (string.Equals(this.engineNumber, value))
                {
                    return;
                }

                this.engineNumber = value;
                this.OnPropertyChanged(nameof(EngineNumber));
            }
        }

        /// <summary>
        /// EngineCapacity is kept as free text, not a number; CalculateExitRpm parses it whenever
        /// the exit RPM is derived, and text that does not parse gives an exit RPM of 0.
        /// </summary>
        [SessionData(true)]
        public string EngineCapacity
        {
            get => this.engineCapacity;

            set
            {
                if (this.engineCapacity == value)
                {
                    return;
                }

                this.engineCapacity = value;
                this.OnPropertyChanged(nameof(EngineCapacity));

                // New entrance and exit RPM values.
                this.exitRpm = this.CalculateExitRpm();
                this.OnPropertyChanged(nameof(ExitRpm));
                // Entrance must be computed after exit: CalculateEntranceRpm reads ExitRpm, whose
                // getter returns the cached field, so swapping these two steps would derive
                // entrance from the previous exit value.
                this.entranceRpm = this.CalculateEntranceRpm();
                this.OnPropertyChanged(nameof(EntranceRpm));
            }
        }

        [SessionData(false)]
        public string ExhaustModel
        {
            get => this.exhaustModel;

            set
            {
                if (this.exhaustModel == value)
                {
                    return;
                }

                this.exhaustModel = value;
                this.OnPropertyChanged(nameof(ExhaustModel));
            }
        }

        /// <summary>
        /// Double properties compare stored and new values through the Compare extension with 1e-11
        /// and skip the update and its notice when it reports ValueIs.Equal, instead of using exact
        /// equality on doubles.
        /// </summary>
        [SessionData(false)]
        public double KerbMass
        {
            get => this.kerbMass;

            set
            {
                if (this.kerbMass.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.kerbMass = value;
                this.OnPropertyChanged(nameof(KerbMass));
            }
        }

        [SessionData(false)]
        public double Power
        {
            get => this.power;

            set
            {
                if (this.power.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.power = value;
                this.OnPropertyChanged(nameof(Power));
            }
        }

        /// <summary>
        /// IdleRpm is compared exactly as an int and enters neither RPM calculation, so changing it
        /// leaves ExitRpm and EntranceRpm as they are.
        /// </summary>
        [SessionData(false)]
        public int IdleRpm
        {
            get => this.idleRpm;

            set
            {
                if (this.idleRpm == value)
                {
                    return;
                }

                this.idleRpm = value;
                this.OnPropertyChanged(nameof(IdleRpm));
            }
        }

        /// <summary>
        /// Rated engine speed scales every band of the exit formula and both terms of the entrance
        /// formula, so changing it refreshes both derived values, just as EngineCapacity does.
        /// </summary>
        [SessionData(true)]
        public int RatedEngineRpm
        {
            get => this.ratedEngineRpm;

            set
            {
                if (this.ratedEngineRpm == value)
                {
                    return;
                }

                this.ratedEngineRpm = value;
                this.OnPropertyChanged(nameof(RatedEngineRpm));

                // New entrance and exit RPM values.
                this.exitRpm = this.CalculateExitRpm();
                this.OnPropertyChanged(nameof(ExitRpm));
                // Same order as in EngineCapacity: exit is cached first so that the entrance
                // calculation reads the new exit value.
                this.entranceRpm = this.CalculateEntranceRpm();
                this.OnPropertyChanged(nameof(EntranceRpm));
            }
        }

        /// <summary>
        /// FrontOffset and RearOffset are the only values Validate checks. It requires each to be
        /// at least 0.001 and their sum to be at least 1.0.
        /// </summary>
        [SessionData(true)]
        public double FrontOffset
        {
            get => this.frontOffset;

            set
            {
                if (this.frontOffset.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.frontOffset = value;
                this.OnPropertyChanged(nameof(FrontOffset));
            }
        }

        [SessionData(true)]
        public double RearOffset
        {
            get => this.rearOffset;

            set
            {
                if (this.rearOffset.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.rearOffset = value;
                this.OnPropertyChanged(nameof(RearOffset));
            }
        }

        [SessionData(false)]
        public string FrontWheelDimensions
        {
            get => this.frontWheelDimensions;

            set
            {
                if (string.Equals(this.frontWheelDimensions, value))
                {
                    return;
                }

                this.frontWheelDimensions = value;
                this.OnPropertyChanged(nameof(FrontWheelDimensions));
            }
        }

        [SessionData(false)]
        public string RearWheelDimensions
        {
            get => this.rearWheelDimensions;

            set
            {
                if (string.Equals(this.rearWheelDimensions, value))
                {
                    return;
                }

                this.rearWheelDimensions = value;
                this.OnPropertyChanged(nameof(RearWheelDimensions));
            }
        }

        [SessionData(false)]
        public string FrontTyreMake
        {
            get => this.frontTyreMake;

            set
            {
                if (string.Equals(this.frontTyreMake, value))
                {
                    return;
                }

                this.frontTyreMake = value;
                this.OnPropertyChanged(nameof(FrontTyreMake));
            }
        }

        [SessionData(false)]
        public string RearTyreMake
        {
            get => this.rearTyreMake;

            set
            {
                if (string.Equals(this.rearTyreMake, value))
                {
                    return;
                }

                this.rearTyreMake = value;
                this.OnPropertyChanged(nameof(RearTyreMake));
            }
        }

        [SessionData(false)]
        public string FrontTyreDimensions
        {
            get => this.frontTyreDimensions;

            set
            {
                if (string.Equals(this.frontTyreDimensions, value))
                {
                    return;
                }

                this.frontTyreDimensions = value;
                // nameof(this.FrontTyreDimensions) yields the plain member name, so the notice
                // carries the same string as the other properties' nameof(Name) form.
                this.OnPropertyChanged(nameof(this.FrontTyreDimensions));
            }
        }

        [SessionData(false)]
        public string RearTyreDimensions
        {
            get => this.rearTyreDimensions;

            set
            {
                if (string.Equals(this.rearTyreDimensions, value))
                {
                    return;
                }

                this.rearTyreDimensions = value;
                this.OnPropertyChanged(nameof(this.RearTyreDimensions));
            }
        }

        [SessionData(false)]
        public string FrontTyreModel
        {
            get => this.frontTyreModel;

            set
            {
                if (string.Equals(this.frontTyreModel, value))
                {
                    return;
                }

                this.frontTyreModel = value;
                this.OnPropertyChanged(nameof(FrontTyreModel));
            }
        }

        [SessionData(false)]
        public string RearTyreModel
        {
            get => this.rearTyreModel;

            set
            {
                if (string.Equals(this.rearTyreModel, value))
                {
                    return;
                }

                this.rearTyreModel = value;
                this.OnPropertyChanged(nameof(RearTyreModel));
            }
        }

        [SessionData(false)]
        public double FrontTyrePressure
        {
            get => this.frontTyrePressure;

            set
            {
                if (this.frontTyrePressure.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.frontTyrePressure = value;
                this.OnPropertyChanged(nameof(FrontTyrePressure));
            }
        }

        [SessionData(false)]
        public double RearTyrePressure
        {
            get => this.rearTyrePressure;

            set
            {
                if (this.rearTyrePressure.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.rearTyrePressure = value;
                this.OnPropertyChanged(nameof(RearTyrePressure));
            }
        }

        /// <summary>
        /// The site and condition properties from here down are descriptive only; neither Validate
        /// nor the RPM calculations read them.
        /// </summary>
        [SessionData(false)]
        public string TestTrack
        {
            get => this.testTrack;

            set
            {
                if (string.Equals(this.testTrack, value))
                {
                    return;
                }

                this.testTrack = value;
                this.OnPropertyChanged(nameof(TestTrack));
            }
        }

        [SessionData(false)]
        public string TestFacility
        {
            get => this.testFacility;

            set
            {
                if (string.Equals(this.testFacility, value))
                {
                    return;
                }

                this.testFacility = value;
                this.OnPropertyChanged(nameof(TestFacility));
            }
        }

        [SessionData(false)]
        public string Comments
        {
            get => this.comments;

            set
            {
                if (string.Equals(this.comments, value))
                {
                    return;
                }

                this.comments = value;
                this.OnPropertyChanged(nameof(Comments));
            }
        }

        [SessionData(false)]
        public string Weather
        {
            get => this.weather;

            set
            {
                if (string.Equals(this.weather, value))
                {
                    return;
                }

                this.weather = value;
                this.OnPropertyChanged(nameof(Weather));
            }
        }

        [SessionData(false)]
        public double Temperature // ∞C
        {
            get => this.temperature;

            set
            {
                if (this.temperature.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.temperature = value;
                this.OnPropertyChanged(nameof(Temperature));
            }
        }

        [SessionData(false)]
        public double TrackTemperature // ∞C
        {
            get => this.trackTemperature;

            set
            {
                if (this.trackTemperature.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.trackTemperature = value;
                this.OnPropertyChanged(nameof(TrackTemperature));
            }
        }

        [SessionData(false)]
        public double Humidity // %
        {
            get => this.humidity;

            set
            {
                if (this.humidity.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.humidity = value;
                this.OnPropertyChanged(nameof(Humidity));
            }
        }

        [SessionData(false)]
        public double WindSpeed // kph
        {
            get => this.windSpeed;

            set
            {
                if (this.windSpeed.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.windSpeed = value;
                this.OnPropertyChanged(nameof(WindSpeed));
            }
        }

        [SessionData(false)]
        public double BackgroundNoise // dBA
        {
            get => this.backgroundNoise;

            set
            {
                if (this.backgroundNoise.Compare(value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.backgroundNoise = value;
                this.OnPropertyChanged(nameof(BackgroundNoise));
            }
        }

        /// <summary>
        /// A fixed count of 5 handed to the base class for every instance; nothing in this class
        /// reads it.
        /// </summary>
        protected override int? NumberOfTabs => 5;

        /// <summary>
        /// All three flags start true and are cleared together. With the single offset rule, the
        /// only outcomes are either everything allowed with no message, or saving, test and report
        /// all blocked with the offsets message. The settings argument is not consulted by the
        /// rule.
        /// </summary>
        protected override string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            allowToSave = true;
            isValidForReportToRun = true;
            isValidForTestToRun = true;

            var messages = new List<string>();

            // frontOffset (m)
            // The dimension aft of the front axle centreline extending rearwards
            // to the forwardmost aspect of the propulsion engine to the nearest
            // 10 mm if not equal to zero;
            // rearOffset (m)
            // The dimension aft of the rear axle centreline extending rearwards
            // to the rear most aspect of the vehicle to the nearest 10 mm if not equal to zero.
            // The vehicle model length, L, shall be gauged as the sum of the front offset, rear
            // offset and the distance between the centreline of the axles to the nearest 10 mm.
            if (this.frontOffset < 0.001 || this.rearOffset < 0.001 || (this.frontOffset + this.rearOffset) < 1.0)
            {
                // Worked case: front 0.4 and rear 0.5 each pass the 0.001 floor, but their sum of
                // 0.9 is under 1.0, so all three flags clear; front 0.6 and rear 0.5 sum to 1.1
                // and pass. A zero offset fails the floor whatever the other is.
                allowToSave = false;
                isValidForReportToRun = false;
                isValidForTestToRun = false;
                messages.Add(Resources.Message_FrontAndRearOffsetsMustBeDefined);
            }

            // Messages are joined one per line with Environment.NewLine; an empty list returns
            // null rather than an empty string, so callers see null as no problems.
            return messages.Any() ? string.Join(Environment.NewLine, messages) : null;
        }

        /// <summary>
        /// W07 v3.1 Pass-by test procedure:
        /// V¬exit is the engine speed at the rear end of the test road (6)
        /// (measured at the maximum opening of the throttle and in the highest gear);
        ///<para> </para>
        /// W06 v4.2 Road load indicator test procedure:
        /// V¬exit is the peak engine speed (highest value that can be reached),
        /// regardless of gear used, when at full load and maximum throttle
        /// (we assume this speed is reached during acceleration at the rear end of the test road).
        /// </summary>
        [SessionData(true)]
        public double? ExitRpm
        {
            // Reading ExitRpm can compute and cache the value and raise a change notice from
            // inside the getter, but only on the first read, since the field stays non-null
            // afterwards. There is no setter, so the value changes only through EngineCapacity or
            // RatedEngineRpm.
            get
            {
                if (!this.exitRpm.HasValue)
                {
                    this.exitRpm = this.CalculateExitRpm();
                    this.OnPropertyChanged(nameof(ExitRpm));
                }

                return this.exitRpm;
            }
        }

        /// <summary>
        /// W07 v3.1 and W06 v4.2:
        ///
        /// V¬entrance is the engine speed at the front end of the test road
        /// (when selected gear is reached with full load after the accelerating process).
        /// </summary>
        [SessionData(true)]
        public double? EntranceRpm
        {
            // Same lazy pattern as ExitRpm. Because the entrance calculation reads ExitRpm, a
            // first read here can fill both caches and raise two notices, the exit notice first.
            get
            {
                if (!this.entranceRpm.HasValue)
                {
                    this.entranceRpm = this.CalculateEntranceRpm();
                    this.OnPropertyChanged(nameof(EntranceRpm));
                }

                return this.entranceRpm;
            }
        }

        /// <summary>
        /// Takes the smaller of half the rated speed and the exit speed less a tenth of the rated
        /// speed. With rated 6000 and capacity 500, exit is 4140, so min(3000, 3540) = 3000; with
        /// capacity 1000, exit is 3300, so min(3000, 2700) = 2700.
        /// </summary>
        private double CalculateEntranceRpm()
        {
            return Math.Min(this.RatedEngineRpm * 0.5, this.ExitRpm.GetValueOrDefault() - (this.RatedEngineRpm * 0.1));
        }

        /// <summary>
        /// Returns 0 for empty or unparsable capacity text; otherwise it picks one of three bands
        /// by the parsed capacity and scales the rated engine speed by that band's factor.
        /// </summary>
        private double CalculateExitRpm()
        {
            var value = 0.0;

            if (string.IsNullOrEmpty(this.EngineCapacity))
            {
                return value;
            }

            // The text is lowercased, every 'c' is removed and the rest is trimmed, so "1600cc"
            // and "1600 CC" both parse as 1600. double.TryParse without a format provider follows
            // the current culture for separators.
            if (!double.TryParse(this.EngineCapacity.ToLowerInvariant().Replace("c", string.Empty).Trim(), out var engineCapacity))
            {
                return value;
            }

            // Passing car exit RPM formations on page 38
            if (engineCapacity < 176)
            {
                // Below 176 the factor is a flat 0.95; with rated 6000 this gives 5700. A capacity
                // of exactly 176 falls to the next band.
                value = 0.95 * this.RatedEngineRpm;
            }
            else if (engineCapacity < 676)
            {
                // From 176 up to but not including 676, the factor falls by 0.0008 per unit:
                // 0.9492 at 176, 0.69 at 500 (4140 at rated 6000) and 0.5492 near 676. The band
                // thus nearly meets the flat 0.95 and 0.55 on either side.
                value = (1.09 - (0.0008 * engineCapacity)) * this.RatedEngineRpm;
            }
            else
            {
                // At 676 and above the factor is a flat 0.55; with rated 6000 this gives 3300.
                value = 0.55 * this.RatedEngineRpm;
            }

            return value;
        }
    }
}
