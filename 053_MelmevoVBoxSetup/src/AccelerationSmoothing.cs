/*
 * Holds the lateral and longitudinal acceleration smoothing settings as two bindable values that
 * raise change notifications when set. Both property setters pass the incoming value through
 * MelmevoModule.CheckValueInRange with bounds 0.00 and 5.00 before storing it.
 */
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public class AccelerationSmoothing : BasePropertyChanged
    {
        private double _LateralAccelerationSmoothing;
        private double _LongitudinalAccelerationSmoothing;

        /// <summary>
        /// The constructor stores both values directly, so they skip the 0.00 to 5.00 range check
        /// and raise no change notification.
        /// </summary>
        public AccelerationSmoothing(double lateralAccelerationSmoothing, double longitudinalAccelerationSmoothing)
        {
            _LateralAccelerationSmoothing = lateralAccelerationSmoothing;
            _LongitudinalAccelerationSmoothing = longitudinalAccelerationSmoothing;
        }

        public double LateralAccelerationSmoothing
        {
            get { return _LateralAccelerationSmoothing; }
            set
            {
                // The property name is raised only after the checked value has been stored, so
                // listeners read the new value.
                _LateralAccelerationSmoothing = MelmevoModule.CheckValueInRange(0.00, 5.00, value);
                RaisePropertyChanged("LateralAccelerationSmoothing");
            }
        }

        public double LongitudinalAccelerationSmoothing
        {
            get { return _LongitudinalAccelerationSmoothing; }
            set
            {
                _LongitudinalAccelerationSmoothing = MelmevoModule.CheckValueInRange(0.00, 5.00, value);
                RaisePropertyChanged("LongitudinalAccelerationSmoothing");
            }
        }
    }
}
