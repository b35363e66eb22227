using System.Collections.Generic;

namespace Melmevo.DataSource.Can
{
    /// <summary>
    /// The frame sizes (data length in bytes) a CAN or CAN FD frame may have.
    /// </summary>
    public static class DataMessageConstrainer
    {
        private static readonly byte[] CanFdSizesAboveEight = { 12, 16, 20, 24, 32, 48, 64 };

        /// <summary>
        /// The supported data lengths in bytes, smallest first: 1 to 8 for classic CAN (0 too when
        /// allowed), with 12, 16, 20, 24, 32, 48 and 64 added for CAN FD.
        /// </summary>
        public static IEnumerable<byte> GetSupportedDataLengthCodes(bool isFlexibleDataRateCan, bool allowDataLengthCodeZero)
        {
            for (byte size = allowDataLengthCodeZero ? (byte)0 : (byte)1; size <= 8; size++)
            {
                yield return size;
            }

            if (isFlexibleDataRateCan)
            {
                foreach (byte size in CanFdSizesAboveEight)
                {
                    yield return size;
                }
            }
        }
    }
}
