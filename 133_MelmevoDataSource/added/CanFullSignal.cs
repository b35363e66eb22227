using Melmevo.DataSource.Can;
using Melmevo.DataTypes.CAN;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A CAN signal with everything needed to decode it from its frame: physical value = raw * Scale + Offset.
    /// </summary>
    public partial class CanFullSignal : CanSignal
    {
        /// <summary>Gets or sets the name of the group (message or file) the signal belongs to.</summary>
        public string Group { get; set; } = string.Empty;

        public string EncryptedData { get; set; }

        public int UnitSerialNumber { get; set; }

        /// <summary>Gets or sets the start bit as the database file gives it, before any byte order conversion.</summary>
        public byte OriginalStartBit { get; set; }

        /// <summary>Gets or sets the vehicle model the signal belongs to.</summary>
        public string Model { get; set; }

        /// <summary>The vehicle make the signal is for (the CAN display export groups by it).</summary>
        public string Make { get; set; }

        // Settings of a CAN transmit (CANTran) output of the signal.
        public CANTranChannels CanTranChannel { get; set; }

        public CANTranPriorities CanTranPriority { get; set; }

        public CANTranOutputTypes CanTranOutputType { get; set; }

        public byte CanTranOutputLevel { get; set; }

        /// <summary>Gets the signal's frame as a new editable frame (the group is the frame's name).</summary>
        public DataFrame DataFrame => new DataFrame { Name = this.Group, Identifier = (uint)base.Identifier, IsExtended = this.IsExtended, DataLengthCode = base.DataLengthCode };

        /// <summary>Gets the signal's layout and scaling as a new editable signal.</summary>
        public DataSignal DataSignal => new DataSignal
        {
            Name = this.Name, Units = this.Units, StartBit = base.StartBit, Length = base.Length, ByteOrder = this.ByteOrder,
            DataFormat = this.DataFormat, Scale = this.Scale, Offset = this.Offset, Minimum = this.Minimum, Maximum = this.Maximum,
            MultiplexorType = this.MultiplexorType, Multiplexor = base.Multiplexor.HasValue ? (uint?)base.Multiplexor.Value : null
        };

        /// <summary>
        /// Turns a raw value of the signal into its physical value.
        /// </summary>
        public double ToPhysical(double raw) => raw * this.Scale + this.Offset;

        /// <summary>
        /// A copy of the signal (its settings are values and text, so the copy shares nothing that
        /// can change).
        /// </summary>
        public override object Clone() => this.MemberwiseClone();
    }
}
