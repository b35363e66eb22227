using System;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.Comms.Serial;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What the dual antenna settings of the VBOX 3i v3 and VBOX 4 modules (050, 091) take from their
    /// base: the antenna separation and orientation, the five slip points (centre of gravity, front
    /// left/right, rear left/right), the two calibration values, the port the calibrations run on
    /// and the module's call that stores a calibration's result.
    /// </summary>
    public abstract partial class DualAntennaSettingsBase
    {
        protected OrientationMode orientation;
        protected float antennaSeparation;
        protected ImuLeverArmOffsets centreOfGravitySlipOffset;
        protected ImuLeverArmOffsets frontLeftSlipOffset;
        protected ImuLeverArmOffsets frontRightSlipOffset;
        protected ImuLeverArmOffsets rearLeftSlipOffset;
        protected ImuLeverArmOffsets rearRightSlipOffset;
        private float trueHeadingAlignment;
        private float pitchRollLevel;

        public OrientationMode Orientation
        {
            get => orientation;
            set
            {
                orientation = value;
                RaisePropertyChanged();
            }
        }

        public float AntennaSeparation
        {
            get => antennaSeparation;
            set
            {
                antennaSeparation = value;
                RaisePropertyChanged();
            }
        }

        public ImuLeverArmOffsets CentreOfGravitySlipOffset => centreOfGravitySlipOffset;

        public ImuLeverArmOffsets FrontLeftSlipOffset => frontLeftSlipOffset;

        public ImuLeverArmOffsets FrontRightSlipOffset => frontRightSlipOffset;

        public ImuLeverArmOffsets RearLeftSlipOffset => rearLeftSlipOffset;

        public ImuLeverArmOffsets RearRightSlipOffset => rearRightSlipOffset;

        /// <summary>The true heading alignment (degrees) the unit applies.</summary>
        public float TrueHeadingAlignment
        {
            get => trueHeadingAlignment;
            set
            {
                trueHeadingAlignment = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>The pitch/roll level (degrees) the unit applies.</summary>
        public float PitchRollLevel
        {
            get => pitchRollLevel;
            set
            {
                pitchRollLevel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>The port the calibrations run on.</summary>
        public ComPort Port { get; set; }

        /// <summary>
        /// The module's call that puts a calibration's value on the unit (mode, value, the
        /// calibration running); its task tells whether it succeeded.
        /// </summary>
        public Func<CalibrationType, float, DualAntennaCalibrationBase, Task<bool>> SetCalibrationData { get; set; }

        /// <summary>Puts a new point in the place of one in use.</summary>
        public abstract void ChangeOffsetInUse(ImuLeverArmOffsets offsetToReplace, ImuLeverArmOffsets newOffset);

        /// <summary>Sets the logging of the slip module's channels after the points in use.</summary>
        public abstract void UpdateSlipModuleChannelStatus(IVBoxApiModule slipModule);
    }
}

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What the internal analogue input calibrations of the VBOX 3i v3 and VBOX 4 modules take from
    /// their base: whether the unit's firmware calibrates its inputs, the port, the unit's hardware
    /// code, the calibration itself and the two-point scale and offset it saves.
    /// </summary>
    public abstract partial class InternalAnalogueToDigitalCalibrationBase
    {
        protected InternalAnalogueToDigitalCalibrationBase(bool isInternalA2DCalibrationEnabled, ComPort port, string hardwareCode)
        {
            IsInternalA2DCalibrationEnabled = isInternalA2DCalibrationEnabled;
            Port = port;
            HardwareCode = hardwareCode;
        }

        /// <summary>Whether the unit's firmware takes an internal calibration of its inputs.</summary>
        public bool IsInternalA2DCalibrationEnabled { get; }

        public ComPort Port { get; }

        public string HardwareCode { get; }

        /// <summary>
        /// Calibrates the first <paramref name="numberOfChannels"/> inputs from their raw readings at
        /// the two measured voltages.
        /// </summary>
        public abstract bool Calibrate(double fiveVoltMeasured, double[] fiveVoltRaw, double twelveVoltMeasured, double[] twelveVoltRaw, int numberOfChannels = 4);

        /// <summary>
        /// The scale and offset of each of the first <paramref name="numberOfChannels"/> inputs, from
        /// two points: the raw reading at the measured 5 V and at the measured 12 V, so that
        /// scale * raw + offset gives the measured voltage at both.
        /// </summary>
        protected (double Scale, double Offset)[] GetScaleOffset(double fiveVoltMeasured, double[] fiveVoltRaw, double twelveVoltMeasured, double[] twelveVoltRaw, int numberOfChannels)
        {
            var result = new (double Scale, double Offset)[numberOfChannels];
            for (var i = 0; i < numberOfChannels; i++)
            {
                var scale = (twelveVoltMeasured - fiveVoltMeasured) / (twelveVoltRaw[i] - fiveVoltRaw[i]);
                result[i] = (scale, fiveVoltMeasured - scale * fiveVoltRaw[i]);
            }

            return result;
        }
    }
}

namespace Melmevo.VBox.Setup
{
    public abstract partial class InternalAnalogueToDigitalCalibrationBase
    {
        /// <summary>The reference voltage being measured in the calibration (the VBOX 3i v2 setup UI's steps).</summary>
        public enum VoltageValue
        {
            None,
            FiveVolts,
            TwelveVolts,
        }
    }
}

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The raw readings the internal A/D calibration takes (the VBOX 3i v2 setup UI's calibration
    /// window): the inputs read through the unit's port, and the range each reading must lie in
    /// at the two reference voltages (chosen, README: the reference voltage ±10 %).
    /// </summary>
    public abstract partial class InternalAnalogueToDigitalCalibrationBase
    {
        public double _5Max => 5.5;

        public double _5Min => 4.5;

        public double _12Max => 13.2;

        public double _12Min => 10.8;

        /// <summary>The inputs' present readings; false when the unit did not answer.</summary>
        public bool GetRawReadings(out double[] data)
        {
            var readings = Port?.WatchInternalADC_StandardProtocol();
            data = readings?.Select(r => (double)r).ToArray() ?? new double[0];
            return readings != null;
        }

        /// <summary>
        /// For each of the first inputs: whether both readings lie in their ranges, and whether the
        /// unit gave no reading at all (both zero), which its firmware does when it is too old to
        /// take the calibration.
        /// </summary>
        public (bool dataIsValid, bool deemsFirmwareIsTooOld)[] CheckRawValues(double[] fiveVoltsRaw, double[] twelveVoltsRaw, int numberOfChannels)
        {
            var result = new (bool dataIsValid, bool deemsFirmwareIsTooOld)[numberOfChannels];
            for (var i = 0; i < numberOfChannels; i++)
            {
                result[i] = (fiveVoltsRaw[i] >= _5Min && fiveVoltsRaw[i] <= _5Max && twelveVoltsRaw[i] >= _12Min && twelveVoltsRaw[i] <= _12Max,
                             fiveVoltsRaw[i] == 0 && twelveVoltsRaw[i] == 0);
            }

            return result;
        }
    }
}
