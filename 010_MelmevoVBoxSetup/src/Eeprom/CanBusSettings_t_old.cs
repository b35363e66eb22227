/*
 * Describes a packed binary layout of CAN bus settings for marshalling: update rate, orientation,
 * two VCI bit-timing register pairs, a stabilised output value and a termination flag word. The
 * nested structs format themselves, and the outer ToString combines them into a four-line summary.
 * The termination struct also repacks its flags into one byte through OldFormat.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static Melmevo.VBox.Setup.DataTypes.ByteSwapped;
using Single = Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single;
using Int32 = Melmevo.VBox.Setup.DataTypes.ByteSwapped.Int32;
using UInt16 = Melmevo.VBox.Setup.DataTypes.ByteSwapped.UInt16;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// Pack = 1 places fields back to back with no alignment gaps, so the order and size of these
    /// fields fix the marshalled byte layout, and reordering or adding fields changes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanBusSettings_t_old
    {
        public Single UpdateRateHz;
        public Int32 Orientation;

        public Vci_t Vci1;
        public Vci_t Vci2;

        public Int32 StablilisedOutput;

        public ActiveTermination_t ActiveTermintation;

        /// <summary>
        /// Each VCI entry marshals to four bytes: BTR0, BTR1 and two padding bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Vci_t
        {
            public byte Btr0;
            public byte Btr1;

            /// <summary>
            /// SizeConst makes the marshaller reserve exactly two bytes for this array in the
            /// packed layout.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly sbyte[] Padding;

            public override String ToString()
            {
                return "BTR0 : 0x" + this.Btr0.ToString("X2") + ", BTR1 : 0x" + this.Btr1.ToString("X2");
            }
        }
        
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ActiveTermination_t
        {
            /// <summary>
            /// These masks evaluate to 1, 2, 4 and 8, selecting bits 0 to 3 of Bits.
            /// </summary>
            private static readonly int CanMask = (int)Math.Pow(2, 0);
            private static readonly int SerMask = (int)Math.Pow(2, 1);
            private static readonly int Can2Mask = (int)Math.Pow(2, 2);
            private static readonly int Ser2Mask = (int)Math.Pow(2, 3);

            private Int32 Bits;

            /// <summary>
            /// The getter tests one bit, and the setter either ORs the mask in or ANDs with its
            /// complement, leaving the other bits unchanged; the other three flags work the same
            /// way.
            /// </summary>
            public Boolean CanEnabled
            {
                get { return ((this.Bits & CanMask) == CanMask); }
                set { this.Bits = (Int32)(value ? this.Bits | CanMask : this.Bits & ~CanMask); }
            }

            public Boolean SerEnabled
            {
                get { return ((this.Bits & SerMask) == SerMask); }
                set { this.Bits = (Int32)(value ? this.Bits | SerMask : this.Bits & ~SerMask); }
            }

            public Boolean Can2Enabled
            {
                get { return ((this.Bits & Can2Mask) == Can2Mask); }
                set { this.Bits = (Int32)(value ? this.Bits | Can2Mask : this.Bits & ~Can2Mask); }
            }

            public Boolean Ser2Enabled
            {
                get { return ((this.Bits & Ser2Mask) == Ser2Mask); }
                set { this.Bits = (Int32)(value ? this.Bits | Ser2Mask : this.Bits & ~Ser2Mask); }
            }

            /// <summary>
            /// Maps the flags to a different bit layout: CAN becomes value 1, CAN2 becomes 2 and
            /// SER2 becomes 32, while SER gets no bit here. For example, with CAN and SER2 enabled
            /// the result is 1 | 32 = 33.
            /// </summary>
            public byte OldFormat
            {
                get
                {
                    UInt16 oldFormatBits = 0;
                    if (this.CanEnabled)
                        oldFormatBits |= 1;
                    if (this.Can2Enabled)
                        oldFormatBits |= 2;
                    if (this.Ser2Enabled)
                        oldFormatBits |= 32;
                    return (byte)oldFormatBits;

                }
            }

            public override String ToString()
            {
                return String.Format("CAN : {0}, SER : {1}, CAN2 : {2}, SER2 : {3}", this.CanEnabled, this.SerEnabled, this.Can2Enabled, this.Ser2Enabled);
            }
        }
        /// <summary>
        /// The rate, VCI and termination lines are each ended by AppendLine, except the last, which
        /// has no trailing newline.
        /// </summary>
        public override String ToString()
        {
            return new StringBuilder()
                .AppendLine(String.Format("Update rate Hz = {0}, Orientation = {1}, StablilisedOutput = {2}", this.UpdateRateHz, this.Orientation, this.StablilisedOutput))
                .AppendLine(String.Format("VCI 1 : {0}", this.Vci1))
                .AppendLine(String.Format("VCI 2 : {0}", this.Vci2))
                .Append(String.Format("Termination : {0}", this.ActiveTermintation)).ToString();
        }
    }
}
