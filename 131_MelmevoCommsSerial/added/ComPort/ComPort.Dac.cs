using System;
using System.Collections.Generic;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The calibration requests of the DAC01/DAC02 module: <see cref="VBoxSubCommand.CalibrationMode"/>
    /// with a mode byte (the module's own codes: 255 starts the calibration, 254 sets every
    /// analogue output to its maximum, 0 ends the calibration), or with
    /// <see cref="DacCalibrationValues"/> and the measured output values, each answered with an ACK.
    /// </summary>
    public partial class ComPort
    {
        /// <summary>
        /// The calibration-mode argument that carries the measured values: the four maxima, then
        /// the four minima, each a 4-byte IEEE single, least significant byte first (as the
        /// module's settings memory holds them).
        /// </summary>
        public const byte DacCalibrationValues = 0xFD;

        /// <summary>
        /// Puts the DAC module's outputs into the given calibration mode; false when the unit did
        /// not acknowledge it.
        /// </summary>
        public bool CalibrateDac(byte mode) =>
            StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.CalibrationMode, mode));

        /// <summary>
        /// Sends the measured maximum and minimum of the four analogue outputs for the module to
        /// store; false when the unit did not acknowledge them.
        /// </summary>
        public bool CalibrateDac(float maximum1, float maximum2, float maximum3, float maximum4, float minimum1, float minimum2, float minimum3, float minimum4)
        {
            var arguments = new List<byte> { DacCalibrationValues };
            foreach (float value in new[] { maximum1, maximum2, maximum3, maximum4, minimum1, minimum2, minimum3, minimum4 })
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }
                arguments.AddRange(bytes);
            }
            return StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.CalibrationMode, arguments.ToArray()));
        }
    }
}
