// Stand-in for a VBOX unit (a device): the calibration requests of a DAC01/DAC02 module on it
// (Melmevo.Comms.Serial.ComPort.ComPort.CalibrateDac): the calibration mode it was put in, and
// the measured output values it was given to store; and the VBOX Micro's distance reset.
using System;
using Melmevo.Comms.Serial.ComPort;

namespace VBoxUnit
{
    public sealed partial class Unit
    {
        /// <summary>The last calibration mode the DAC module was put in (0: not calibrating).</summary>
        public byte DacCalibrationMode { get; private set; }

        /// <summary>The measured values last stored: the four maxima, then the four minima.</summary>
        public float[] DacCalibrationValues { get; private set; }

        /// <summary>How many times the unit was told to reset its accumulated distance (VBOX Micro).</summary>
        public int TotalDistanceResetCount { get; private set; }

        private byte[] AnswerDacCalibration(byte[] body)
        {
            if (body.Length < 2)
            {
                return StandardProtocol.Reply(false);
            }

            if (body[1] != ComPort.DacCalibrationValues)
            {
                DacCalibrationMode = body[1];
                return StandardProtocol.Reply(true);
            }

            if (body.Length < 2 + 8 * 4)
            {
                return StandardProtocol.Reply(false);
            }

            var values = new float[8];
            for (int i = 0; i < values.Length; i++)
            {
                byte[] bytes = new byte[4];
                Array.Copy(body, 2 + i * 4, bytes, 0, 4);
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }
                values[i] = BitConverter.ToSingle(bytes, 0);
            }
            DacCalibrationValues = values;
            return StandardProtocol.Reply(true);
        }
    }
}
