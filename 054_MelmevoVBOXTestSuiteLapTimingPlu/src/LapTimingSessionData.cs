/*
 * Holds the descriptive details of a lap timing session: vehicle, driver, engine, exhaust, track,
 * facility and comments. There are ten string properties, and each follows the same pattern of
 * comparing the incoming value, storing it and raising a change notification only when it differs.
 * Every property carries SessionData(false). The session has two tabs, and validation accepts any
 * settings without a message.
 */
namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    #region using...

    #region Using referenced namespaces

    using System;
    using System.Xml.Serialization;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;

    #endregion using referenced namespaces

    #endregion using...

    public class LapTimingSessionData : SessionDataBase
    {
        /// <summary>
        /// The same attribute and the same compare-store-notify setter are repeated for all ten
        /// properties below.
        /// </summary>
        [SessionData(false)]
        public string VehicleModel
        {
            get => this.vehicleModel;
            set
            {
                // string.Equals(string, string) compares ordinally and case-sensitively. Assigning
                // null over null raises nothing, while changing "abc" to "ABC" does raise an
                // event.
                if (string.Equals(value, this.vehicleModel))
                {
                    return;
                }

                // The field is written before notifying, so handlers reading VehicleModel get the
                // new value.
                this.vehicleModel = value;
                this.OnPropertyChanged(nameof(this.VehicleModel));
            }
        }
        [SessionData(false)]
        public string VehicleNumber
        {
            get => this.vehicleNumber;
            set
            {
                if (string.Equals(value, this.vehicleNumber))
                {
                    return;
                }

                this.vehicleNumber = value;
                this.OnPropertyChanged(nameof(this.VehicleNumber));
            }
        }
        [SessionData(false)]
        public string DriverName
        {
            get => this.driverName;
            set
            {
                if (string.Equals(value, this.driverName))
                {
                    return;
                }

                this.driverName = value;
                this.OnPropertyChanged(nameof(this.DriverName));
            }
        }
        [SessionData(false)]
        public string EngineModel
        {
            get => this.engineModel;
            set
            {
                if (string.Equals(value, this.engineModel))
                {
                    return;
                }

                this.engineModel = value;
                this.OnPropertyChanged(nameof(this.EngineModel));
            }
        }
        [SessionData(false)]
        public string EngineNumber
        {
            get => this.engineNumber;
            set
            {
                if (string.Equals(value, this.engineNumber))
                {
                    return;
                }

                this.engineNumber = value;
                this.OnPropertyChanged(nameof(this.EngineNumber));
            }
        }
        [SessionData(false)]
        public string EngineCapacity
        {
            get => this.engineCapacity;
            set
            {
                if (string.Equals(value, this.engineCapacity))
                {
                    return;
                }

                this.engineCapacity = value;
                this.OnPropertyChanged(nameof(this.EngineCapacity));
            }
        }
        [SessionData(false)]
        public string ExhaustModel
        {
            get => this.exhaustModel;
            set
            {
                if (string.Equals(value, this.exhaustModel))
                {
                    return;
                }

                this.exhaustModel = value;
                this.OnPropertyChanged(nameof(this.ExhaustModel));
            }
        }
        /// <summary>
        /// TestTrack and TestFacility are separate free strings, and nothing here ties either of
        /// them to the view model's Circuit.
        /// </summary>
        [SessionData(false)]
        public string TestTrack
        {
            get => this.testTrack;
            set
            {
                if (string.Equals(value, this.testTrack))
                {
                    return;
                }

                this.testTrack = value;
                this.OnPropertyChanged(nameof(this.TestTrack));
            }
        }
        [SessionData(false)]
        public string TestFacility
        {
            get => this.testFacility;
            set
            {
                if (string.Equals(value, this.testFacility))
                {
                    return;
                }

                this.testFacility = value;
                this.OnPropertyChanged(nameof(this.TestFacility));
            }
        }
        [SessionData(false)]
        public string Comments
        {
            get => this.comments;
            set
            {
                if (string.Equals(value, this.comments))
                {
                    return;
                }

                this.comments = value;
                this.OnPropertyChanged(nameof(this.Comments));
            }
        }

        /// <summary>
        /// All backing strings start as null, so every getter returns null until a value is
        /// assigned.
        /// </summary>
        private string vehicleModel;
        private string vehicleNumber;
        private string driverName;
        private string engineModel;
        private string engineNumber;
        private string engineCapacity;
        private string exhaustModel;
        private string testTrack;
        private string testFacility;
        private string comments;
        private int tabIndex;
        /// <summary>
        /// Tells the base class that the session settings have two tabs.
        /// </summary>
        protected override int? NumberOfTabs => 2;

        /// <summary>
        /// The settings argument is not inspected. All three flags are set to true, so saving,
        /// running the test and running the report are always allowed.
        /// </summary>
        protected override string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            allowToSave = true;
            isValidForReportToRun = true;
            isValidForTestToRun = true;

            // Returning null means no validation message.
            return null;
        }
    }
}
