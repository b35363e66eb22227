/*
 * Stores the descriptive details of a park-assist test session, covering track, vehicle, driver,
 * weather and tyres, in plain fields behind properties. Every property carries the same
 * SessionData(false) attribute and reports changes through the base class's OnPropertyChanged.
 * Most setters compare the new value with the stored one and notify only when they differ. The
 * temperature, track temperature and humidity setters store and notify on every assignment. No
 * setter checks ranges, units or nulls.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    public class ParkAssistSessionData : SessionDataBase
    {
        /// <summary>
        /// Until they are assigned, string fields hold null and double fields hold 0.0, so a new
        /// instance reports those values.
        /// </summary>
        private string testTrack;
        private string testFacility;
        private string comments;
        private string vehicleModel;
        private string vehicleNumber;
        private string driverName;
        private double unladenKerbMass;
        private string weather;
        private double temperature;
        private double trackTemperature;
        private double humidityPercentage;
        private double windSpeed;
        private string windDirection;
        private double ambientIllumination;
        private string frontTyreSize;
        private string frontTyreModel;
        private double frontTyrePressure;
        private string backTyreSize;
        private string backTyreModel;
        private double backTyrePressure;

        [SessionData(false)]
        public string TestTrack
        {
            get => testTrack;
            set
            {
                // String != compares contents, so assigning an equal but separate string does not
                // notify. Replacing null with "" counts as a change.
                if (testTrack != value)
                {
                    testTrack = value;
                    // nameof keeps the raised name tied to the property, so a rename cannot leave
                    // listeners waiting for an old name.
                    OnPropertyChanged(nameof(TestTrack));
                }
            }
        }

        [SessionData(false)]
        public string TestFacility
        {
            get => testFacility;
            set
            {
                if (testFacility != value)
                {
                    testFacility = value;
                    OnPropertyChanged(nameof(TestFacility));
                }
            }
        }

        [SessionData(false)]
        public string Comments
        {
            get => comments;
            set
            {
                if (comments != value)
                {
                    comments = value;
                    OnPropertyChanged(nameof(Comments));
                }
            }
        }
        
        [SessionData(false)]
        public string VehicleModel
        {
            get => vehicleModel;
            set
            {
                if (vehicleModel != value)
                {
                    vehicleModel = value;
                    OnPropertyChanged(nameof(VehicleModel));
                }
            }
        }

        [SessionData(false)]
        public string VehicleNumber
        {
            get => vehicleNumber;
            set
            {
                if (vehicleNumber != value)
                {
                    vehicleNumber = value;
                    OnPropertyChanged(nameof(VehicleNumber));
                }
            }
        }

        [SessionData(false)]
        public string DriverName
        {
            get => driverName;
            set
            {
                if (driverName != value)
                {
                    driverName = value;
                    OnPropertyChanged(nameof(DriverName));
                }
            }
        }

        [SessionData(false)]
        public double UnladenKerbMass
        {
            get => unladenKerbMass;
            set
            {
                // Double != is exact: 1500.0 replaced by 1500.0000001 notifies. NaN over NaN also
                // notifies each time, because NaN != NaN is true.
                if (unladenKerbMass != value)
                {
                    unladenKerbMass = value;
                    OnPropertyChanged(nameof(UnladenKerbMass));
                }
            }
        }

        [SessionData(false)]
        public string Weather
        {
            get => weather;
            set
            {
                if (weather != value)
                {
                    weather = value;
                    OnPropertyChanged(nameof(Weather));
                }
            }
        }

        [SessionData(false)]
        public double Temperature
        {
            get => temperature;
            set
            {
                // There is no comparison here, so assigning 20.0 twice raises PropertyChanged
                // twice.
                temperature = value;
                OnPropertyChanged(nameof(Temperature));
            }
        }

        [SessionData(false)]
        public double TrackTemperature
        {
            get => trackTemperature;
            set
            {
                // This setter also stores and notifies unconditionally, like Temperature.
                trackTemperature = value;
                OnPropertyChanged(nameof(TrackTemperature));
            }
        }

        [SessionData(false)]
        public double HumidityPercentage
        {
            get => humidityPercentage;
            set
            {
                // The value is stored as given, with nothing limiting it to a percentage range,
                // and the setter notifies on every assignment.
                humidityPercentage = value;
                OnPropertyChanged(nameof(HumidityPercentage));
            }
        }

        [SessionData(false)]
        public double WindSpeed
        {
            get => windSpeed;
            set
            {
                // The exact double comparison means tiny differences from rounding in the source
                // value still count as changes.
                if (windSpeed != value)
                {
                    windSpeed = value;
                    OnPropertyChanged(nameof(WindSpeed));
                }
            }
        }

        [SessionData(false)]
        public string WindDirection
        {
            get => windDirection;
            set
            {
                // Direction is kept as free text, with no parsing or normalising, so the same
                // direction written two ways counts as a change.
                if (windDirection != value)
                {
                    windDirection = value;
                    OnPropertyChanged(nameof(WindDirection));
                }
            }
        }

        [SessionData(false)]
        public double AmbientIllumination
        {
            get => ambientIllumination;
            set
            {
                // Illumination follows the same compare-then-notify rule as the other double
                // fields.
                if (ambientIllumination != value)
                {
                    ambientIllumination = value;
                    OnPropertyChanged(nameof(AmbientIllumination));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreSize
        {
            get => frontTyreSize;
            set
            {
                if (frontTyreSize != value)
                {
                    frontTyreSize = value;
                    OnPropertyChanged(nameof(FrontTyreSize));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreModel
        {
            get => frontTyreModel;
            set
            {
                if (frontTyreModel != value)
                {
                    frontTyreModel = value;
                    OnPropertyChanged(nameof(FrontTyreModel));
                }
            }
        }

        [SessionData(false)]
        public double FrontTyrePressure
        {
            get => frontTyrePressure;
            set
            {
                // Pressure is a bare double with no unit attached. Whatever unit the caller uses
                // is stored and shown unchanged.
                if (frontTyrePressure != value)
                {
                    frontTyrePressure = value;
                    OnPropertyChanged(nameof(FrontTyrePressure));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreSize
        {
            get => backTyreSize;
            set
            {
                // The back tyre fields mirror the front tyre fields one for one, so a change to
                // one set usually needs the same change in the other.
                if (backTyreSize != value)
                {
                    backTyreSize = value;
                    OnPropertyChanged(nameof(BackTyreSize));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreModel
        {
            get => backTyreModel;
            set
            {
                if (backTyreModel != value)
                {
                    backTyreModel = value;
                    OnPropertyChanged(nameof(BackTyreModel));
                }
            }
        }

        [SessionData(false)]
        public double BackTyrePressure
        {
            get => backTyrePressure;
            set
            {
                if (backTyrePressure != value)
                {
                    backTyrePressure = value;
                    OnPropertyChanged(nameof(BackTyrePressure));
                }
            }
        }

        /// <summary>
        /// Overrides the base class's tab count with a fixed 5, and the base class decides how that
        /// count is used.
        /// </summary>
        protected override int? NumberOfTabs => 5;

        /// <summary>
        /// The parameterless constructor leaves every field at its default. Values arrive later
        /// through the setters, which notify by the rules above.
        /// </summary>
        public ParkAssistSessionData()
        {
        }
    }
}
