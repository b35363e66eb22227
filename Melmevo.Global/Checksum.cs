using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Global
{
    /// <summary>
    /// CRC-16 (MSB first, start value 0) over a record whose last two bytes hold the CRC of the
    /// bytes before them, high byte first.
    /// </summary>
    public static class Checksum
    {
        /// <summary>
        /// True when the CRC of the first length-2 bytes equals the two trailing bytes. Throws
        /// CheckSumException when length is under 2 or more than the data holds.
        /// </summary>
        public static bool Check(IEnumerable<byte> data, uint length, ushort polynomial)
        {
            var bytes = data.Take((int)length).ToList();
            if (length < 2 || bytes.Count < length)
                throw new CheckSumException("Record too short for a checksum");
            ushort crc = Calculate(bytes.Take(bytes.Count - 2), polynomial);
            return crc == (ushort)((bytes[bytes.Count - 2] << 8) | bytes[bytes.Count - 1]);
        }

        public static ushort Calculate(IEnumerable<byte> data, ushort polynomial)
        {
            ushort crc = 0;
            foreach (var b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ polynomial) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
