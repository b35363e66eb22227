/*
 * Holds four brake test parameters as bindable properties: a start speed, an end speed, a
 * corrected-distance start speed and whether distance is corrected automatically.
 */
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public class BrakeTestSettings : BasePropertyChanged
    {
        private bool autoCorrectDistance;
        private float correctedDistanceSpeed;
        private float endSpeed;
        private float startSpeed;

        /// <summary>
        /// Writes the values straight into the fields, so no change events fire while the object is
        /// built.
        /// </summary>
        internal BrakeTestSettings(float startSpeed, float endSpeed, float correctedDistanceSpeed, bool autoCorrectDistance)
        {
            this.startSpeed = startSpeed;
            this.endSpeed = endSpeed;
            this.correctedDistanceSpeed = correctedDistanceSpeed;
            this.autoCorrectDistance = autoCorrectDistance;
        }

        public bool AutoCorrectDistance
        {
            get
            {
                return autoCorrectDistance;
            }

            // None of the setters compares against the old value, so every assignment raises its
            // change event.
            set
            {
                autoCorrectDistance = value;
                RaisePropertyChanged("AutoCorrectDistance");
            }
        }

        public float CorrectedDistanceStartSpeed
        {
            get
            {
                return correctedDistanceSpeed;
            }

            // Exposed as CorrectedDistanceStartSpeed but backed by correctedDistanceSpeed; the
            // event carries the property name.
            set
            {
                correctedDistanceSpeed = value;
                RaisePropertyChanged("CorrectedDistanceStartSpeed");
            }
        }

        public float EndSpeed
        {
            get
            {
                return endSpeed;
            }

            set
            {
                endSpeed = value;
                RaisePropertyChanged("EndSpeed");
            }
        }

        public float StartSpeed
        {
            get
            {
                return startSpeed;
            }

            set
            {
                startSpeed = value;
                RaisePropertyChanged("StartSpeed");
            }
        }
    }
}
