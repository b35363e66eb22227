using Melmevo.DataTypes.CAN;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A CAN signal with everything needed to decode it from its frame: physical value = raw * Scale + Offset.
    /// </summary>
    public class CanFullSignal : CanSignal
    {
        /// <summary>Gets or sets the name of the group (message or file) the signal belongs to.</summary>
        public string Group { get; set; } = string.Empty;

        public int Identifier { get; set; }

        public bool IsExtended { get; set; }

        public byte StartBit { get; set; }

        public byte Length { get; set; }

        public int DataLengthCode { get; set; } = 8;

        public ByteOrder ByteOrder { get; set; }

        public DataFormat DataFormat { get; set; }

        public double Scale { get; set; } = 1.0;

        public double Offset { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public MultiplexorType MultiplexorType { get; set; }

        /// <summary>Gets or sets the multiplexer value for which this signal is present.</summary>
        public float Multiplexor { get; set; }

        public bool IsEncrypted { get; set; }

        public string EncryptedData { get; set; }

        public int UnitSerialNumber { get; set; }

        /// <summary>Gets or sets the start bit as the database file gives it, before any byte order conversion.</summary>
        public byte OriginalStartBit { get; set; }

        /// <summary>Gets or sets the vehicle model the signal belongs to.</summary>
        public string Model { get; set; }

        // Settings of a CAN transmit (CANTran) output of the signal.
        public CANTranChannels CanTranChannel { get; set; }

        public CANTranPriorities CanTranPriority { get; set; }

        public CANTranOutputTypes CanTranOutputType { get; set; }

        public byte CanTranOutputLevel { get; set; }

        /// <summary>
        /// Turns a raw value of the signal into its physical value.
        /// </summary>
        public double ToPhysical(double raw) => raw * this.Scale + this.Offset;
    }
}
