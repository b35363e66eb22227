/*
 * Holds one gyro axis's calibration: an offset and six signed gains for positive and negative X, Y
 * and Z. Each value sits in the EEPROM as one element of a three-element array. The constructor
 * reads column index from GyroOffset and from every GCompensation gain array. The setters change
 * only these local copies while raising PropertyChanged, and UpdateEeprom puts the values back
 * into a column of the struct, so nothing reaches the EEPROM image until that call runs.
 */
namespace Melmevo.VBox.Setup
{
    using Melmevo.Utilities;

    public class GyroCalibration : BasePropertyChanged
    {
        private short offset;
        private short xPositiveGain;
        private short xNegativeGain;
        private short yPositiveGain;
        private short yNegativeGain;
        private short zPositiveGain;
        private short zNegativeGain;

        /// <summary>
        /// Valid indexes are 0 to 2, matching the SizeConst of 3 on GyroOffset and each gain array
        /// in Model; with arrays of that length a larger index throws IndexOutOfRangeException on
        /// the first read. The struct arrives by value, but its array fields are references, so
        /// these reads see the caller's data.
        /// </summary>
        internal GyroCalibration(Model.EepromDefinition eeprom, short index)
        {
            this.offset = eeprom.GyroOffset[index];
            this.xPositiveGain = eeprom.GCompensation.XPositiveGain[index];
            this.xNegativeGain = eeprom.GCompensation.XNegativeGain[index];
            this.yPositiveGain = eeprom.GCompensation.YPositiveGain[index];
            this.yNegativeGain = eeprom.GCompensation.YNegativeGain[index];
            this.zPositiveGain = eeprom.GCompensation.ZPositiveGain[index];
            this.zNegativeGain = eeprom.GCompensation.ZNegativeGain[index];
        }

        public short Offset
        {
            get { return this.offset; }
            set
            {
                this.offset = value;
                this.RaisePropertyChanged(nameof(this.Offset));
            }
        }

        public short XPositiveGain
        {
            get { return this.xPositiveGain; }
            set
            {
                this.xPositiveGain = value;
                this.RaisePropertyChanged(nameof(this.XPositiveGain));
            }
        }

        public short XNegativeGain
        {
            get { return this.xNegativeGain; }
            set
            {
                this.xNegativeGain = value;
                this.RaisePropertyChanged(nameof(this.XNegativeGain));
            }
        }

        public short YPositiveGain
        {
            get { return this.yPositiveGain; }
            set
            {
                this.yPositiveGain = value;
                this.RaisePropertyChanged(nameof(this.YPositiveGain));
            }
        }

        public short YNegativeGain
        {
            get { return this.yNegativeGain; }
            set
            {
                this.yNegativeGain = value;
                this.RaisePropertyChanged(nameof(this.YNegativeGain));
            }
        }

        public short ZPositiveGain
        {
            get { return this.zPositiveGain; }
            set
            {
                this.zPositiveGain = value;
                this.RaisePropertyChanged(nameof(this.ZPositiveGain));
            }
        }

        public short ZNegativeGain
        {
            get { return this.zNegativeGain; }
            set
            {
                this.zNegativeGain = value;
                this.RaisePropertyChanged(nameof(this.ZNegativeGain));
            }
        }

        /// <summary>
        /// The index i must equal the one this object was built with, or the values land in another
        /// axis's column; for example, a yaw object built from column 0 and written with i = 1
        /// would overwrite pitch.
        /// </summary>
        internal void UpdateEeprom(ref Model.EepromDefinition eeprom, int i)
        {
            eeprom.GyroOffset[i] = this.offset;
            eeprom.GCompensation.XPositiveGain[i] = this.xPositiveGain;
            eeprom.GCompensation.XNegativeGain[i] = this.xNegativeGain;
            eeprom.GCompensation.YPositiveGain[i] = this.yPositiveGain;
            eeprom.GCompensation.YNegativeGain[i] = this.yNegativeGain;
            eeprom.GCompensation.ZPositiveGain[i] = this.zPositiveGain;
            eeprom.GCompensation.ZNegativeGain[i] = this.zNegativeGain;
        }
    }
}
