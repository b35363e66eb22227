/*
 * Holds the unit's calibration values from the EEPROM image as editable, change-notifying
 * properties: three mode and smoothing bytes, plus three GyroCalibration objects built from axis
 * indexes 0, 1 and 2. The constructor copies values out of an EepromDefinition, and UpdateEeprom
 * writes them back into one passed by reference. Each object must use the same axis index in both
 * directions so its data returns to the column it came from. Changes inside a GyroCalibration are
 * raised again here under the name Yaw, Pitch or Roll, so one listener on this object sees every
 * edit.
 */
namespace Melmevo.VBox.Setup
{
    using Melmevo.Utilities;

    public class CalibrationSettings : BasePropertyChanged
    {
        private byte calibrationMode;

        private byte inertialSmoothing;

        private byte temperatureSmoothing;

        private GyroCalibration yaw;

        private GyroCalibration pitch;

        private GyroCalibration roll;

        internal CalibrationSettings(Model.EepromDefinition eeprom)
        {
            this.calibrationMode = eeprom.CalibrationMode;
            this.inertialSmoothing = eeprom.InertialSmoothing;
            this.temperatureSmoothing = eeprom.TemperatureSmoothing;

            this.yaw = new GyroCalibration(eeprom, 0);
            // Relaying the child's event means a gain edit on the yaw axis raises Yaw here, and
            // that is the event the owner's listener reacts to.
            this.yaw.PropertyChanged += (s, e) => this.RaisePropertyChanged(nameof(this.Yaw));
            this.pitch = new GyroCalibration(eeprom, 1);
            this.pitch.PropertyChanged += (s, e) => this.RaisePropertyChanged(nameof(this.Pitch));
            this.roll = new GyroCalibration(eeprom, 2);
            this.roll.PropertyChanged += (s, e) => this.RaisePropertyChanged(nameof(this.Roll));
        }

        public byte CalibrationMode
        {
            get { return this.calibrationMode; }
            set
            {
                this.calibrationMode = value;
                this.RaisePropertyChanged(nameof(this.CalibrationMode));
            }
        }

        public byte InertialSmoothing
        {
            get { return this.inertialSmoothing; }
            set
            {
                this.inertialSmoothing = value;
                this.RaisePropertyChanged(nameof(this.InertialSmoothing));
            }
        }

        public byte TemperatureSmoothing
        {
            get { return this.temperatureSmoothing; }
            set
            {
                this.temperatureSmoothing = value;
                this.RaisePropertyChanged(nameof(this.TemperatureSmoothing));
            }
        }

        public GyroCalibration Yaw
        {
            get { return this.yaw; }
            set
            {
                this.yaw = value;
                this.RaisePropertyChanged(nameof(this.Yaw));
            }
        }

        public GyroCalibration Pitch
        {
            get { return this.pitch; }
            set
            {
                this.pitch = value;
                this.RaisePropertyChanged(nameof(this.Pitch));
            }
        }

        public GyroCalibration Roll
        {
            get { return this.roll; }
            set
            {
                this.roll = value;
                this.RaisePropertyChanged(nameof(this.Roll));
            }
        }

        /// <summary>
        /// Takes the struct by reference because EepromDefinition is a value type whose three byte
        /// fields are stored inline; writing them into a copy would leave the caller's struct
        /// unchanged. The index given to each axis matches the one used in the constructor.
        /// </summary>
        internal void UpdateEeprom(ref Model.EepromDefinition eeprom)
        {
            eeprom.CalibrationMode = this.calibrationMode;
            eeprom.InertialSmoothing = this.inertialSmoothing;
            eeprom.TemperatureSmoothing = this.temperatureSmoothing;

            this.yaw.UpdateEeprom(ref eeprom, 0);
            this.pitch.UpdateEeprom(ref eeprom, 1);
            this.roll.UpdateEeprom(ref eeprom, 2);
        }
    }
}
