/*
 * Holds descriptive metadata for a session: test location, weather, vehicle, engine, driver, tyres
 * and wheels. Each item is a property backed by a private field and marked SessionData(false).
 * Every setter returns early when the new value equals the current one; otherwise it stores the
 * value and raises OnPropertyChanged. Text properties use ordinal, case-sensitive string equality,
 * and numeric ones compare within 1e-11 through Maths.Compare. The class also overrides
 * NumberOfTabs to report 5.
 */
using System;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.SessionManager;
using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base
{
    /// <summary>
    /// Abstract, so a session uses it only through a derived type.
    /// </summary>
    public abstract class BaseSessionData : SessionDataBase
    {
        private string testTrack;
        [SessionData(false)]
        public string TestTrack
        {
            get => testTrack;
            set
            {
                // Static string.Equals treats two nulls as equal and null as different from an
                // empty string. So changing "" to null, or null to "", still raises a change.
                if (string.Equals(testTrack, value))
                {
                    return;
                }
                testTrack = value;
                // Reached only when the value really differs, so repeated assignments of the same
                // text raise no notification.
                OnPropertyChanged();
            }
        }

        private string testFacility;
        [SessionData(false)]
        public string TestFacility
        {
            get => testFacility;
            set
            {
                if (string.Equals(testFacility, value))
                {
                    return;
                }
                testFacility = value;
                OnPropertyChanged();
            }
        }

        private string comments;
        [SessionData(false)]
        public string Comments
        {
            get => comments;
            set
            {
                if (string.Equals(comments, value))
                {
                    return;
                }
                comments = value;
                OnPropertyChanged();
            }
        }

        private string weather;
        [SessionData(false)]
        public string Weather
        {
            get => weather;
            set
            {
                if (string.Equals(weather, value))
                {
                    return;
                }
                weather = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Numeric fields start at 0 unless an initializer says otherwise.
        /// </summary>
        private double temperature;
        [SessionData(false)]
        public double Temperature
        {
            get => temperature;
            set
            {
                // Values within the 1e-11 tolerance count as unchanged, so a tiny rounding
                // difference is neither stored nor announced.
                if (Maths.Compare(temperature, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                temperature = value;
                OnPropertyChanged();
            }
        }

        private double trackTemperature;
        [SessionData(false)]
        public double TrackTemperature
        {
            get => trackTemperature;
            set
            {
                if (Maths.Compare(trackTemperature, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                trackTemperature = value;
                OnPropertyChanged();
            }
        }

        private double humidity;
        [SessionData(false)]
        public double Humidity
        {
            get => humidity;
            set
            {
                if (Maths.Compare(humidity, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                humidity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at 5.0, unlike the other numeric fields, which start at 0.
        /// </summary>
        private double windSpeed = 5.0;
        [SessionData(false)]
        public double WindSpeed
        {
            get => windSpeed;
            set
            {
                // Assigning 5.0 to a new instance therefore raises nothing.
                if (Maths.Compare(windSpeed, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                windSpeed = value;
                OnPropertyChanged();
            }
        }

        private string vehicleModel;
        [SessionData(false)]
        public string VehicleModel
        {
            get => vehicleModel;
            set
            {
                // Comparison is case-sensitive, so changing only the letter case counts as a
                // change.
                if (string.Equals(vehicleModel, value))
                {
                    return;
                }
                vehicleModel = value;
                OnPropertyChanged();
            }
        }

        private double power;
        [SessionData(false)]
        public double Power
        {
            get => power;
            set
            {
                // No range check: any value that differs beyond the tolerance, negative or zero
                // included, is stored.
                if (Maths.Compare(power, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                power = value;
                OnPropertyChanged();
            }
        }

        private double kerbMass;
        [SessionData(false)]
        public double KerbMass
        {
            get => kerbMass;
            set
            {
                if (Maths.Compare(kerbMass, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                kerbMass = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Held as text, so leading zeros and letters survive unchanged.
        /// </summary>
        private string vehicleNumber;
        [SessionData(false)]
        public string VehicleNumber
        {
            get => vehicleNumber;
            set
            {
                if (string.Equals(vehicleNumber, value))
                {
                    return;
                }
                vehicleNumber = value;
                OnPropertyChanged();
            }
        }

        private string engineModel;
        [SessionData(false)]
        public string EngineModel
        {
            get => engineModel;
            set
            {
                if (string.Equals(engineModel, value))
                {
                    return;
                }
                engineModel = value;
                OnPropertyChanged();
            }
        }

        private string engineNumber;
        [SessionData(false)]
        public string EngineNumber
        {
            get => engineNumber;
            set
            {
                if (string.Equals(engineNumber, value))
                {
                    return;
                }
                engineNumber = value;
                OnPropertyChanged();
            }
        }

        private string driverName;
        [SessionData(false)]
        public string DriverName
        {
            get => driverName;
            set
            {
                if (string.Equals(driverName, value))
                {
                    return;
                }
                driverName = value;
                OnPropertyChanged();
            }
        }

        private string frontTyreMake;
        [SessionData(false)]
        public string FrontTyreMake
        {
            get => frontTyreMake;
            set
            {
                if (string.Equals(frontTyreMake, value))
                {
                    return;
                }
                frontTyreMake = value;
                OnPropertyChanged();
            }
        }

        private string rearTyreMake;
        [SessionData(false)]
        public string RearTyreMake
        {
            get => rearTyreMake;
            set
            {
                if (string.Equals(rearTyreMake, value))
                {
                    return;
                }
                rearTyreMake = value;
                OnPropertyChanged();
            }
        }

        private string frontTyreDimensions;
        [SessionData(false)]
        public string FrontTyreDimensions
        {
            get => frontTyreDimensions;
            set
            {
                if (string.Equals(frontTyreDimensions, value))
                {
                    return;
                }
                frontTyreDimensions = value;
                OnPropertyChanged();
            }
        }

        private string rearTyreDimensions;
        [SessionData(false)]
        public string RearTyreDimensions
        {
            get => rearTyreDimensions;
            set
            {
                if (string.Equals(rearTyreDimensions, value))
                {
                    return;
                }
                rearTyreDimensions = value;
                OnPropertyChanged();
            }
        }

        private string frontTyreModel;
        [SessionData(false)]
        public string FrontTyreModel
        {
            get => frontTyreModel;
            set
            {
                if (string.Equals(frontTyreModel, value))
                {
                    return;
                }
                frontTyreModel = value;
                OnPropertyChanged();
            }
        }

        private string rearTyreModel;
        [SessionData(false)]
        public string RearTyreModel
        {
            get => rearTyreModel;
            set
            {
                if (string.Equals(rearTyreModel, value))
                {
                    return;
                }
                rearTyreModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same tolerance rule as the other numeric properties; no unit or range is enforced.
        /// </summary>
        private double frontTyrePressure;
        [SessionData(false)]
        public double FrontTyrePressure
        {
            get => frontTyrePressure;
            set
            {
                if (Maths.Compare(frontTyrePressure, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                frontTyrePressure = value;
                OnPropertyChanged();
            }
        }

        private double rearTyrePressure;
        [SessionData(false)]
        public double RearTyrePressure
        {
            get => rearTyrePressure;
            set
            {
                if (Maths.Compare(rearTyrePressure, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                rearTyrePressure = value;
                OnPropertyChanged();
            }
        }

        private string frontWheelDimensions;
        [SessionData(false)]
        public string FrontWheelDimensions
        {
            get => frontWheelDimensions;
            set
            {
                if (string.Equals(frontWheelDimensions, value))
                {
                    return;
                }
                frontWheelDimensions = value;
                OnPropertyChanged();
            }
        }

        private string rearWheelDimensions;
        [SessionData(false)]
        public string RearWheelDimensions
        {
            get => rearWheelDimensions;
            set
            {
                if (string.Equals(rearWheelDimensions, value))
                {
                    return;
                }
                rearWheelDimensions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Overrides the base tab count with a fixed 5 for every derived session.
        /// </summary>
        protected override int? NumberOfTabs => 5;
    }
}
