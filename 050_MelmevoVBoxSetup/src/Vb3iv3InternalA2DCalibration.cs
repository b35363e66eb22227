/*
 * Applies a two-point A/D calibration to a VBox3iv3. Scale and offset come from measured and raw
 * readings at five and twelve volts, and the result is written through the COM port.
 */
using Melmevo.Comms.Serial;

namespace Melmevo.VBox.Setup
{
    public class Vb3iv3InternalA2DCalibration : InternalAnalogueToDigitalCalibrationBase
    {
        private int A2DEepromAddress { get; set; }

        private int A2DStructureSize { get; set; }

        internal Vb3iv3InternalA2DCalibration(bool isInternalA2DCalibrationEnabled, ComPort port, string hardwareCode, int a2dEepromAddress, int a2dStructureSize) : base(isInternalA2DCalibrationEnabled, port, hardwareCode)
        {
            A2DEepromAddress = a2dEepromAddress; 
            A2DStructureSize = a2dStructureSize;
        }

        public override bool Calibrate(double fiveVoltMeasured, double[] fiveVoltRaw, double twelveVoltMeasured, double[] twelveVoltRaw, int numberOfChannels = 4)
        {
            // When calibration is disabled, nothing is sent and false is returned.
            if (!IsInternalA2DCalibrationEnabled)
                return false;

            // The port's save result is passed back, so false also signals a failed write.
            return Port.SaveA2DCalibration(GetScaleOffset(fiveVoltMeasured, fiveVoltRaw, twelveVoltMeasured, twelveVoltRaw, numberOfChannels));
        }
    }
}
