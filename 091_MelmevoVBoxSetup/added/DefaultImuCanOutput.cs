namespace Melmevo.VBox.Setup
{
    using System.Collections.Generic;
    using Melmevo.DataSource;

    /// <summary>The identifiers of the IMU's CAN output messages.</summary>
    internal static class MelmevoCanMessages
    {
        public const uint Message0x600 = 0x600;
        public const uint Message0x601 = 0x601;
        public const uint Message0x602 = 0x602;
        public const uint Message0x603 = 0x603;
    }

    /// <summary>
    /// The signals of the IMU's CAN output messages for a CAN database file, as the module lays
    /// the messages out (ViewModel.GpsAndImu.cs, CreateImuCanChannels): two 32-bit big-endian values per
    /// message, bytes 0-3 then 4-7 (start bits 24 and 56, as the other default outputs count
    /// them). The values are taken as IEEE floats of the units their names give (chosen; no file
    /// gives their format, README). Each read builds new signals.
    /// </summary>
    internal static class DefaultImuCanOutput
    {
        public static List<CanFullSignal> Default0x600 => Message(0x600, (CanChannelDisplayNames.YawRate_DegPerSec, "°/s"), (CanChannelDisplayNames.XAcceleration, "g"));

        public static List<CanFullSignal> Default0x601 => Message(0x601, (CanChannelDisplayNames.YAcceleration, "g"), (CanChannelDisplayNames.Height, "m"));

        public static List<CanFullSignal> Default0x602 => Message(0x602, (CanChannelDisplayNames.PitchRate, "°/s"), (CanChannelDisplayNames.RollRate, "°/s"));

        public static List<CanFullSignal> Default0x603 => Message(0x603, (CanChannelDisplayNames.ZAcceleration, "g"));

        private static List<CanFullSignal> Message(uint identifier, params (string Name, string Units)[] values)
        {
            var signals = new List<CanFullSignal>();
            for (int i = 0; i < values.Length; i++)
            {
                signals.Add(new CanFullSignal
                {
                    Name = values[i].Name,
                    Units = values[i].Units,
                    Identifier = (int)identifier,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.IEEE_Float,
                    ByteOrder = ByteOrder.BigEndian,
                    Scale = 1,
                    Offset = 0,
                    StartBit = (byte)(24 + (32 * i)),
                    Length = 32,
                });
            }

            return signals;
        }
    }
}
