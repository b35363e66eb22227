// Stand-in for a VBOX unit (a device): the calibration of its internal analogue inputs
// (Melmevo.Comms.Serial.ComPort.ComPort.SaveA2DCalibration): whether its firmware takes one, and
// the scale and offset of each input it was given to save.
using System;
using Melmevo.Comms.Serial.ComPort;

namespace VBoxUnit
{
    public sealed partial class Unit
    {
        /// <summary>Whether the unit's firmware takes an internal calibration of its inputs.</summary>
        public bool InternalA2DCalibrationEnabled { get; set; } = true;

        /// <summary>The scale and offset of each input last saved; null before any.</summary>
        public (float Scale, float Offset)[] A2DCalibration { get; private set; }

        private byte[] AnswerA2DCalibration(byte[] body)
        {
            if (body[0] == ComPort.InternalA2DCalibrationQueryCommand)
            {
                return StandardProtocol.Reply(true, 1, (byte)(InternalA2DCalibrationEnabled ? 1 : 0));
            }

            if (!InternalA2DCalibrationEnabled || (body.Length - 1) % 8 != 0)
            {
                return StandardProtocol.Reply(false);
            }

            var calibration = new (float Scale, float Offset)[(body.Length - 1) / 8];
            for (int i = 0; i < calibration.Length; i++)
            {
                calibration[i] = (Single(body, 1 + i * 8), Single(body, 5 + i * 8));
            }
            A2DCalibration = calibration;
            return StandardProtocol.Reply(true);
        }

        private static float Single(byte[] data, int offset) =>
            BitConverter.ToSingle(BitConverter.GetBytes((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]), 0);
    }
}
