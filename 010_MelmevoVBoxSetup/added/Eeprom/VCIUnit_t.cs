// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code uses, in order.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A channel requested from a vehicle interface over CAN: the request identifier (byte-swapped
    /// in the older layouts), the signal's direction (bit 7 set: Intel byte order), start bit,
    /// length, the message length and the scaling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VCIUnit_t
    {
        public uint RequestID;
        public byte RequestDirection;
        public byte RequestPositionStart;
        public byte RequestLength;
        public byte DLC;
        public float Scale;
        public float Offset;
    }
}
