namespace Melmevo.Comms.Serial.ComPort
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The calibration of the unit's internal analogue inputs (the VBOX 3i v3 and VBOX 4 modules):
    /// whether the unit's firmware takes one, and the scale and offset of each input saved in the
    /// unit. The sub-command numbers are not in the tree (chosen; README): they follow the GPS
    /// message rate's (0x48).
    /// </summary>
    public partial class ComPort
    {
        /// <summary>Answered with one byte: 1 when the unit's firmware takes an internal calibration.</summary>
        public const byte InternalA2DCalibrationQueryCommand = 0x49;

        /// <summary>
        /// [scale, offset of each input, each a 4-byte IEEE single, high byte first], answered with
        /// an ACK when the unit saved them.
        /// </summary>
        public const byte SaveA2DCalibrationCommand = 0x4A;

        /// <summary>Whether the unit's firmware takes an internal calibration of its analogue inputs; false when it did not answer.</summary>
        public bool IsInternalAnalogueToDigitalCalibrationEnabled() =>
            FirstByte(VBoxQuery(InternalA2DCalibrationQueryCommand), out byte enabled) && enabled == 1;

        /// <summary>
        /// Saves the scale and offset of each input (in input order) in the unit; false when the
        /// unit did not acknowledge them.
        /// </summary>
        public bool SaveA2DCalibration((double Scale, double Offset)[] calibration) =>
            StandardCommand(SaveA2DCalibrationRequest(calibration));

        /// <summary>The request that saves the scale and offset of each input.</summary>
        internal static byte[] SaveA2DCalibrationRequest((double Scale, double Offset)[] calibration)
        {
            var arguments = new List<byte>();
            foreach (var (scale, offset) in calibration)
            {
                arguments.AddRange(SingleHighByteFirst(scale));
                arguments.AddRange(SingleHighByteFirst(offset));
            }
            return StandardProtocol.VBoxRequest((VBoxSubCommand)SaveA2DCalibrationCommand, arguments.ToArray());
        }

        private static byte[] SingleHighByteFirst(double value) => BigEndian(BitConverter.ToInt32(BitConverter.GetBytes((float)value), 0));
    }
}
