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

    /// <summary>
    /// The VBOX 4 module's (091) calibration state while it writes a calibration's result to the
    /// unit: the status shown meanwhile and the flag its settings code sets around the write.
    /// </summary>
    public abstract partial class DualAntennaCalibrationBase
    {
        /// <summary>Set while the module writes the calibration's settings to the unit.</summary>
        public bool IsUpdatingSettings { get; set; }

        public void SetCalibrationStatus(CalibrationStatusType status) => CalibrationStatus = status;
    }

    /// <summary>
    /// The lowest speed at which the VBOX 4's true heading alignment calibration runs (091): the
    /// unit reports it from eeprom layout 9.0 on; else it is 25 km/h and not configurable.
    /// </summary>
    public abstract partial class DualAntennaSettingsBase
    {
        protected float trueHeadingAlignmentMinimumCalibrationSpeedKmh;

        public float TrueHeadingAlignmentMinimumCalibrationSpeedKmh
        {
            get => trueHeadingAlignmentMinimumCalibrationSpeedKmh;
            set
            {
                trueHeadingAlignmentMinimumCalibrationSpeedKmh = value;
                RaisePropertyChanged();
            }
        }

        public bool IsTrueHeadingAlignmentMinimumCalibrationSpeedKmhConfigurable { get; protected set; }
    }
}
