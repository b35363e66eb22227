namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The range of voltages a unit's internal analogue inputs measure, by hardware revision.
    /// </summary>
    public class VoltageRange
    {
        public VoltageRange(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; }

        public double Maximum { get; }
    }

    /// <summary>
    /// The voltage range of the inputs for the unit's hardware code, which the VBOX 4 module's
    /// calibration gives as that of the VBOX 3i hardware 1.3 inputs.
    /// </summary>
    public abstract partial class InternalAnalogueToDigitalCalibrationBase
    {
        /// <summary>The inputs of the VBOX 3i hardware 1.3: ±50 V (chosen; no file gives it).</summary>
        protected static readonly VoltageRange VB3iHardWare_1_3 = new VoltageRange(-50, 50);

        protected virtual VoltageRange GetVoltageRange(string hardwareCode) => VB3iHardWare_1_3;
    }
}
