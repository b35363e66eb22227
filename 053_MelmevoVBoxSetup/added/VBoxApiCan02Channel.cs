using System;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.DataSource;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A CAN input channel of the unit (a channel on the external CAN bus): the CAN signal it
    /// decodes is kept in its extra information. The layout is not in the tree and is chosen
    /// (README): identifier (4 bytes, high byte first), start bit, length in bits, data length
    /// code, byte order, data format and flags (bit 0: extended identifier).
    /// </summary>
    public partial class VBoxApiCan02Channel : VBoxApiChannelBase
    {
        private const int SignalLength = 10;

        public VBoxApiCan02Channel(RecordId id, byte channelIndex, (string name, string units, float scale, float offset, ChannelStatusBits status, byte[] extraInfo) channel)
            : base(id, channelIndex, channel)
        {
            if (ExtraInformation == null || ExtraInformation.Length < SignalLength)
            {
                var signal = new byte[SignalLength];
                ExtraInformation?.CopyTo(signal, 0);
                ExtraInformation = signal;
            }
        }

        public uint Identifier
        {
            get => (uint)(ExtraInformation[0] << 24 | ExtraInformation[1] << 16 | ExtraInformation[2] << 8 | ExtraInformation[3]);
            set => Set(() =>
            {
                ExtraInformation[0] = (byte)(value >> 24);
                ExtraInformation[1] = (byte)(value >> 16);
                ExtraInformation[2] = (byte)(value >> 8);
                ExtraInformation[3] = (byte)value;
            });
        }

        public byte StartBit
        {
            get => ExtraInformation[4];
            set => Set(() => ExtraInformation[4] = value);
        }

        public byte Length
        {
            get => ExtraInformation[5];
            set => Set(() => ExtraInformation[5] = value);
        }

        public byte DataLengthCode
        {
            get => ExtraInformation[6];
            set => Set(() => ExtraInformation[6] = value);
        }

        public ByteOrder ByteOrder
        {
            get => (ByteOrder)ExtraInformation[7];
            set => Set(() => ExtraInformation[7] = (byte)value);
        }

        public DataFormat DataFormat
        {
            get => (DataFormat)ExtraInformation[8];
            set => Set(() => ExtraInformation[8] = (byte)value);
        }

        public bool IsExtended
        {
            get => (ExtraInformation[9] & 1) == 1;
            set => Set(() => ExtraInformation[9] = (byte)(value ? ExtraInformation[9] | 1 : ExtraInformation[9] & ~1));
        }

        /// <summary>
        /// Takes the signal picked in a CAN database (067's channel dialog): its frame, decoding,
        /// name, units, scale and offset.
        /// </summary>
        public void Copy(ICanSignal source)
        {
            Identifier = (uint)source.Identifier;
            IsExtended = source.IsExtended;
            StartBit = source.StartBit;
            Length = source.Length;
            DataLengthCode = source.DataLengthCode;
            ByteOrder = source.ByteOrder;
            DataFormat = source.DataFormat;
            Name = source.Name;
            Units = source.Units;
            Scale = source.Scale;
            Offset = source.Offset;
        }

        /// <summary>Changes the signal on a copy of the extra information, so that its change is seen.</summary>
        private void Set(Action change)
        {
            var signal = (byte[])ExtraInformation.Clone();
            ExtraInformation = signal;
            change();
            RaisePropertyChanged(nameof(ExtraInformation));
        }
    }
}
