using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.R41Test
{
    public partial class R41Settings
    {
        /// <summary>
        /// The test's target speed in km/h; a settings file without it reads 0, which the service
        /// sets back to 50 (TargetVehicleSpeedKmh) once the plug-in is read.
        /// </summary>
        [DataMember]
        private double testSpeed = TargetVehicleSpeedKmh;

        public double TestSpeed
        {
            get
            {
                return testSpeed;
            }
            set
            {
                if (testSpeed != value)
                {
                    testSpeed = value;
                    OnPropertyChanged("TestSpeed");
                }
            }
        }
    }
}
