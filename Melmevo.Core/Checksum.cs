using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Core
{
    /// <summary>
    /// The CRC-16 that closes every message of a unit's standard serial protocol and other
    /// records: MSB first, start value 0, the two CRC bytes after the data, high byte first.
    /// </summary>
    public static class Checksum
    {
        /// <summary>
        /// The CRC of the first length bytes.
        /// </summary>
        public static uint Calculate(IList<byte> data, uint length, ushort polynomial)
        {
            ushort crc = 0;
            foreach (byte b in data.Take((int)length))
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ polynomial) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        public static uint Calculate(IList<byte> data, uint length, PolynomialUnitType polynomial) =>
            Calculate(data, length, (ushort)polynomial);

        /// <summary>
        /// True when the last two of the first length bytes hold the CRC of the bytes before them.
        /// </summary>
        public static bool Check(IList<byte> data, uint length, ushort polynomial) =>
            length >= 2 && data.Count >= length
            && Calculate(data, length - 2, polynomial) == (uint)((data[(int)length - 2] << 8) | data[(int)length - 1]);

        public static bool Check(IList<byte> data, uint length, PolynomialUnitType polynomial) =>
            Check(data, length, (ushort)polynomial);

        /// <summary>
        /// Puts the CRC of the queued bytes behind them.
        /// </summary>
        public static void Append(Queue<byte> data, PolynomialUnitType polynomial = PolynomialUnitType.User)
        {
            uint crc = Calculate(data.ToList(), (uint)data.Count, polynomial);
            data.Enqueue((byte)(crc >> 8));
            data.Enqueue((byte)crc);
        }
    }
}
