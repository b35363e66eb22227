namespace Melmevo.VBox.Setup
{
    using Comms.Serial;

    /// <summary>
    /// Class that provides internal analogue to digital calibration functions.
    /// </summary>
    public class Vb3iv3InternalA2DCalibration : InternalAnalogueToDigitalCalibrationBase
    {
        #region Constructors

        /// <summary>
        /// The EEPROM address and structure size are held for this device. Calibrate below writes
        /// through the port without using them.
        /// </summary>
        internal Vb3iv3InternalA2DCalibration(bool isInternalA2DCalibrationEnabled, ComPort port, string hardwareCode, int a2dEepromAddress, int a2dStructureSize)
            : base(isInternalA2DCalibrationEnabled, port, hardwareCode)
        {
            this.A2DEepromAddress = a2dEepromAddress;
            this.A2DStructureSize = a2dStructureSize;
        }
        #endregion Constructors

        #region Properties

        private int A2DEepromAddress { get; set; }

        private int A2DStructureSize { get; set; }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Calibrate the internal analogue to digital channels using the values provided.
        /// </summary>
        /// <param name="fiveVoltMeasured">      The external measured 5V value. </param>
        /// <param name="fiveVoltRaw">           The raw voltage return for each channel when 5V is applied. </param>
        /// <param name="twelveVoltMeasured">    The external measured 12V value. </param>
        /// <param name="twelveVoltRaw">         The raw voltage return for each channel when 12V is applied. </param>
        /// <param name="numberOfChannels">      The number of channels to be calibrated. Default is to calibrate all. </param>
        public override bool Calibrate(double fiveVoltMeasured, double[] fiveVoltRaw, double twelveVoltMeasured, double[] twelveVoltRaw, int numberOfChannels = 4)
        {
            // When calibration is disabled nothing is sent to the unit, and false is returned just
            // as for a failed save.
            if (!this.IsInternalA2DCalibrationEnabled)
            {
                return false;
            }

            // Scale and offset for each channel come from two points: raw readings at 5 V and at
            // 12 V against the measured voltages. Only the first numberOfChannels entries of each
            // raw array are used.
            return this.Port.SaveA2DCalibration(this.GetScaleOffset(fiveVoltMeasured, fiveVoltRaw, twelveVoltMeasured, twelveVoltRaw, numberOfChannels));
        }

        #endregion Methods

        protected override VoltageRange GetVoltageRange(string hardwareCode)
        {
            // This device always uses the same voltage range, whatever hardware code is given.
            return VB3iHardWare_1_3;
        }
    }
}
