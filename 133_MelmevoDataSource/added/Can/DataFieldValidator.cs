using System;

namespace Melmevo.DataSource.Can
{
    /// <summary>
    /// Keeps a signal's start bit (its least significant bit) and length inside a frame of
    /// DataLengthCode bytes. Intel signals run upward from the start bit; Motorola signals run up to
    /// bit 7 of the start byte and go on in the byte before it.
    /// </summary>
    public class DataFieldValidator
    {
        private const int BitsInByte = 8;

        public int IntelRightMostStartBit(int dataLengthCode, int length) => Math.Max(0, dataLengthCode * BitsInByte - length);

        public int MotorolaMinimumStartBit(int length) => BitsInByte * ((Math.Max(1, length) - 1) / BitsInByte);

        public int MotorolaMaximumStartBit(int dataLengthCode, int length)
        {
            var lastByte = Math.Max(0, dataLengthCode - 1);
            return lastByte * BitsInByte + Math.Max(0, Math.Min(BitsInByte - 1, dataLengthCode * BitsInByte - length));
        }

        public bool IsStateValid(int dataLengthCode, int length, ByteOrder byteOrder, int startBit)
        {
            if (length < 1 || startBit < 0 || length > dataLengthCode * BitsInByte)
            {
                return false;
            }

            return byteOrder == ByteOrder.Intel
                ? startBit <= this.IntelRightMostStartBit(dataLengthCode, length)
                : startBit <= this.MotorolaMaximumStartBit(dataLengthCode, length) && MotorolaFits(startBit, length);
        }

        /// <summary>
        /// Moves a Motorola start bit that has landed where the signal would run off the front of
        /// the frame on, in the direction it was moving, to the next place where it fits.
        /// </summary>
        public int MotorolaSkipInvalidBlock(int oldStartBit, int newStartBit, int length)
        {
            var step = newStartBit >= oldStartBit ? 1 : -1;
            for (var bit = newStartBit; bit >= 0 && bit < 64 * BitsInByte; bit += step)
            {
                if (MotorolaFits(bit, length))
                {
                    return bit;
                }
            }

            return oldStartBit;
        }

        /// <summary>
        /// Clamps the length to the frame and moves the start bit into the range where a signal
        /// of that length fits.
        /// </summary>
        public (int Length, int StartBit) MakeSignalFit(int dataLengthCode, int length, ByteOrder byteOrder, int startBit)
        {
            var newLength = Math.Max(1, Math.Min(length, dataLengthCode * BitsInByte));
            int minimum = byteOrder == ByteOrder.Intel ? 0 : this.MotorolaMinimumStartBit(newLength);
            int maximum = byteOrder == ByteOrder.Intel ? this.IntelRightMostStartBit(dataLengthCode, newLength) : this.MotorolaMaximumStartBit(dataLengthCode, newLength);
            var newStartBit = Math.Max(minimum, Math.Min(startBit, maximum));
            if (byteOrder != ByteOrder.Intel && !MotorolaFits(newStartBit, newLength))
            {
                newStartBit = this.MotorolaSkipInvalidBlock(newStartBit, newStartBit + 1, newLength);
            }

            return (newLength, newStartBit);
        }

        private static bool MotorolaFits(int startBit, int length) =>
            BitsInByte * (startBit / BitsInByte) + (BitsInByte - startBit % BitsInByte) >= length;
    }
}
