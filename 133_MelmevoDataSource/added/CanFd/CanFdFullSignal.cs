using System;
using Melmevo.DataSource.Can;

namespace Melmevo.DataSource.CanFd
{
    /// <summary>
    /// A full CAN signal of a CAN FD database: frames up to 64 bytes, so bit positions and
    /// identifiers are unsigned.
    /// </summary>
    public class CanFdFullSignal : CanFullSignal, ICloneable
    {
        public CanFdFullSignal()
        {
        }

        /// <summary>
        /// Initializes a new instance from a frame and one of its signals as edited.
        /// </summary>
        public CanFdFullSignal(IDataFrame frame, IDataSignal signal)
        {
            this.Identifier = frame.Identifier;
            this.IsExtended = frame.IsExtended;
            this.DataLengthCode = (uint)frame.DataLengthCode;
            this.Group = frame.Name;
            this.Name = signal.Name;
            this.Units = signal.Units;
            this.StartBit = (uint)signal.StartBit;
            this.OriginalStartBit = (uint)signal.StartBit;
            this.Length = (uint)signal.Length;
            this.ByteOrder = signal.ByteOrder;
            this.DataFormat = signal.DataFormat;
            this.Scale = signal.Scale;
            this.Offset = signal.Offset;
            this.Minimum = signal.Minimum;
            this.Maximum = signal.Maximum;
            this.MultiplexorType = signal.MultiplexorType;
            this.Multiplexor = signal.Multiplexor ?? 0;
        }

        public new uint Identifier
        {
            get => (uint)base.Identifier;
            set => base.Identifier = (int)value;
        }

        public new uint StartBit
        {
            get => (uint)base.StartBit;
            set => base.StartBit = (byte)value;
        }

        public new uint Length
        {
            get => (uint)base.Length;
            set => base.Length = (byte)value;
        }

        public new uint DataLengthCode
        {
            get => (uint)base.DataLengthCode;
            set => base.DataLengthCode = (byte)value;
        }

        public new uint Multiplexor
        {
            get => (uint)(base.Multiplexor ?? 0);
            set => base.Multiplexor = value;
        }

        /// <summary>Gets or sets the start bit as the DBC file gives it (the MSB for Motorola signals).</summary>
        public new uint OriginalStartBit
        {
            get => (uint)base.OriginalStartBit;
            set => base.OriginalStartBit = (byte)value;
        }

        public IdFormatType IdFormat { get; set; }

        /// <summary>Gets or sets whether the signal was loaded from a reference (.ref) file.</summary>
        public bool IsRef { get; set; }

        /// <summary>Gets whether the signal carries an encrypted data segment.</summary>
        public bool HasEncryptedDataSegment => !string.IsNullOrEmpty(this.EncryptedData);

        /// <summary>A shallow copy of the signal.</summary>
        public object Clone() => this.MemberwiseClone();

        /// <summary>
        /// Whether this signal is the other one with possibly shortened name and units: the frame
        /// and bit layout are the same, and this signal's name and units start with the other's.
        /// </summary>
        public bool EqualsCheckNameAndUnitsStartsWith(CanFdFullSignal other) =>
            other != null && this.Identifier == other.Identifier && this.IsExtended == other.IsExtended &&
            this.StartBit == other.StartBit && this.Length == other.Length && this.ByteOrder == other.ByteOrder &&
            (this.Name ?? string.Empty).StartsWith(other.Name ?? string.Empty, StringComparison.Ordinal) &&
            (this.Units ?? string.Empty).StartsWith(other.Units ?? string.Empty, StringComparison.Ordinal);
    }
}
