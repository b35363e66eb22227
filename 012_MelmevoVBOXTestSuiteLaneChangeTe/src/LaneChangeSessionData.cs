/*
 * Holds the descriptive details entered for a lane change session: track, facility, comments,
 * vehicle model and number, driver, weather, air and track temperature. Each detail is a property
 * flagged SessionData(false). The string setters raise a change notification only when the value
 * differs, while the two double setters notify on every assignment, even an unchanged one.
 * NumberOfTabs is fixed at 3.
 */
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.LaneChangeTest
{
    public class LaneChangeSessionData : SessionDataBase
    {
        #region Private members to hold values of properties

        /// <summary>
        /// Backing fields: the strings start as null and the temperatures as 0 until set.
        /// </summary>
        private string testTrack;
        private string testFacility;
        private string comments;
        private string vehicleModel;
        private string vehicleNumber;
        private string driverName;
        private string weather;
        private double temperature;
        private double trackTemperature;
        #endregion 

        #region Properties
        /// <summary>
        /// Test Track of Test 
        /// </summary>
        [SessionData(false)]
        public string TestTrack 
        {
            get
            {
                return testTrack;
            }
            set
            {
                // String != compares by content, so assigning an equal string raises nothing,
                // while null versus "" still counts as a change.
                if (testTrack != value)
                {
                    testTrack = value;
                    // The literal must match the property name for listeners that look the change
                    // up by name; TestFacility uses nameof, which stays correct on rename.
                    this.OnPropertyChanged("TestTrack");
                }
            }
        }
        /// <summary>
        /// Test Facility of Test 
        /// </summary>
        [SessionData(false)]
        public string TestFacility
        {
            get
            {
                return testFacility;
            }
            set
            {
                if (testFacility != value)
                {
                    testFacility = value;
                    this.OnPropertyChanged(nameof(TestFacility));
                }
            }
        }
        /// <summary>
        /// Comments of Test 
        /// </summary>
        [SessionData(false)]
        public string Comments
        {
            get
            {
                return comments;
            }
            set
            {
                if (comments != value)
                {
                    comments = value;
                    this.OnPropertyChanged("Comments");
                }
            }
        }
        /// <summary>
        /// Vehicle Model of Test
        /// </summary>
        [SessionData(false)]
        public string VehicleModel
        {
            get
            {
                return vehicleModel;
            }
            set
            {
                if (vehicleModel != value)
                {
                    vehicleModel = value;
                    this.OnPropertyChanged("VehicleModel");
                }
            }
        }
        /// <summary>
        /// Vehicle Number of Test
        /// </summary>
        [SessionData(false)]
        public string VehicleNumber
        {
            get
            {
                return vehicleNumber;
            }
            set
            {
                if (vehicleNumber != value)
                {
                    vehicleNumber = value;
                    this.OnPropertyChanged("VehicleNumber");
                }
            }
        }
        /// <summary>
        /// Driver Name of Test
        /// </summary>
        [SessionData(false)]
        public string DriverName
        {
            get
            {
                return driverName;
            }
            set
            {
                if (driverName != value)
                {
                    driverName = value;
                    this.OnPropertyChanged("DriverName");
                }
            }
        }
        /// <summary>
        /// Weather of Test
        /// </summary>
        [SessionData(false)]
        public string Weather
        {
            get
            {
                return weather;
            }
            set
            {
                if (weather != value)
                {
                    weather = value;
                    this.OnPropertyChanged("Weather");
                }
            }
        }
        /// <summary>
        /// Temperature During Test
        /// </summary>
        [SessionData(false)]
        public double Temperature
        {
            get
            {
                return temperature;
            }
            // Unlike the string setters there is no equality check, so re-assigning the same
            // temperature still notifies.
            set
            {
                temperature = value;
                this.OnPropertyChanged("Temperature");
            }
        }

        /// <summary>
        /// Track Temperature During Test
        /// </summary>
        [SessionData(false)]
        public double TrackTemperature
        {
            get
            {
                return trackTemperature;
            }
            // Same as Temperature: every assignment notifies, changed or not.
            set
            {
                trackTemperature = value;
                this.OnPropertyChanged("TrackTemperature");
            }
        }

        protected override int? NumberOfTabs
        {
            get
            {
                // A fixed count; this override never returns null.
                return 3;
            }
        }
        #endregion Properties
    }
}
