/*
 * Holds the operator-entered details of one coast-down session: where it ran, the vehicle and
 * driver, the effective weight, the ambient conditions, and the front and back tyres. Each
 * property setter stores its value and raises a change notification through the base class, so
 * bound views and anything listening see edits straight away. Most setters skip the notification
 * when the value is unchanged. Each property carries a SessionData attribute, and only
 * EffectiveWeight passes true. Validate runs before saving, testing or reporting: it rejects a
 * zero weight outright and otherwise defers to the base class checks.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    public class CoastDownABNT_NBRSessionData : SessionDataBase
    {
        private string testTrack;
        private string testFacility;
        private string comments;
        private string vehicleModel;
        private string driverName;
        private double effectiveWeight;
        private double? atmosphericPressure;
        private double? temperature;
        private string weather;
        private double? windSpeed;
        private string frontTyreIDNumber;
        private string frontTyreSize;
        private string frontTyreManufacturer;
        private string frontTyreName;
        private double? frontTyrePressure;
        private string backTyreIDNumber;
        private string backTyreSize;
        private string backTyreManufacturer;
        private string backTyreName;
        private double? backTyrePressure;

        public CoastDownABNT_NBRSessionData()
        {
        }

        [SessionData(false)]
        public string TestTrack
        {
            get => testTrack;

            set
            {
                // String inequality compares by value, so assigning an equal but separate string
                // instance raises no notification.
                if (testTrack != value)
                {
                    testTrack = value;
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

        /// <summary>
        /// The only property marked with SessionData(true); the same property is the one Validate
        /// treats as mandatory.
        /// </summary>
        [SessionData(true)]
        public double EffectiveWeight
        {
            get => effectiveWeight;

            set
            {
                // The exact double comparison means any change at all, however small, counts as a
                // change: for example, 1200.0 to 1200.0000001 still notifies.
                if (effectiveWeight != value)
                {
                    effectiveWeight = value;
                    OnPropertyChanged(nameof(EffectiveWeight));
                }
            }
        }

        [SessionData(false)]
        public double? AtmosphericPressure
        {
            get => atmosphericPressure;

            // This setter has no equality check, so every assignment raises the notification,
            // including one that assigns the current value again. Temperature below works the same
            // way.
            set
            {
                atmosphericPressure = value;
                OnPropertyChanged(nameof(AtmosphericPressure));
            }
        }

        [SessionData(false)]
        public double? Temperature
        {
            get => temperature;

            set
            {
                temperature = value;
                OnPropertyChanged(nameof(Temperature));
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
        public double? WindSpeed
        {
            get => windSpeed;

            set
            {
                // Lifted nullable comparison: null against null counts as equal and raises
                // nothing, while null against 5.0 counts as different and notifies.
                if (windSpeed != value)
                {
                    windSpeed = value;
                    OnPropertyChanged(nameof(WindSpeed));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreIDNumber
        {
            get => frontTyreIDNumber;

            set
            {
                if (frontTyreIDNumber != value)
                {
                    frontTyreIDNumber = value;
                    OnPropertyChanged(nameof(FrontTyreIDNumber));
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
        public string FrontTyreManufacturer
        {
            get => frontTyreManufacturer;

            set
            {
                if (frontTyreManufacturer != value)
                {
                    frontTyreManufacturer = value;
                    OnPropertyChanged(nameof(FrontTyreManufacturer));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreName
        {
            get => frontTyreName;

            set
            {
                if (frontTyreName != value)
                {
                    frontTyreName = value;
                    OnPropertyChanged(nameof(FrontTyreName));
                }
            }
        }

        [SessionData(false)]
        public double? FrontTyrePressure
        {
            get => frontTyrePressure;

            set
            {
                if (frontTyrePressure != value)
                {
                    frontTyrePressure = value;
                    OnPropertyChanged(nameof(FrontTyrePressure));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreIDNumber
        {
            get => backTyreIDNumber;

            set
            {
                if (backTyreIDNumber != value)
                {
                    backTyreIDNumber = value;
                    OnPropertyChanged(nameof(BackTyreIDNumber));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreSize
        {
            get => backTyreSize;

            set
            {
                if (backTyreSize != value)
                {
                    backTyreSize = value;
                    OnPropertyChanged(nameof(BackTyreSize));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreManufacturer
        {
            get => backTyreManufacturer;

            set
            {
                if (backTyreManufacturer != value)
                {
                    backTyreManufacturer = value;
                    OnPropertyChanged(nameof(BackTyreManufacturer));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreName
        {
            get => backTyreName;

            set
            {
                if (backTyreName != value)
                {
                    backTyreName = value;
                    OnPropertyChanged(nameof(BackTyreName));
                }
            }
        }

        [SessionData(false)]
        public double? BackTyrePressure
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
        /// The session editor for this test uses four tabs.
        /// </summary>
        protected override int? NumberOfTabs => 4;

        /// <summary>
        /// Reports three separate permissions through out parameters and returns a message that
        /// explains a refusal.
        /// </summary>
        protected override string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun,
            out bool isValidForReportToRun)
        {
            // A weight of exactly zero, which is also the default for an unset double, blocks
            // saving, running the test and running the report alike. Any nonzero value, negative
            // ones included, passes on to the base checks.
            if (this.EffectiveWeight == 0)
            {
                allowToSave = false;
                isValidForTestToRun = false;
                isValidForReportToRun = false;
                // The returned resource text is the message shown for the rejection. The three out
                // flags above must all be set before returning, because C# requires every out
                // parameter to be assigned.
                return Properties.Resources.WeightMandatoryMessage;
            }

            // With a nonzero weight, all three flags and the message come entirely from the base
            // class checks.
            return base.Validate(settings, out allowToSave, out isValidForTestToRun, out isValidForReportToRun);
        }
    }
}
