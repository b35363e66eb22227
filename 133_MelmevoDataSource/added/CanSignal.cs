using System;
using System.Collections.Generic;
using Melmevo.Utilities;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A named CAN signal with its units, its frame and where its bits lie in the frame.
    /// </summary>
    public partial class CanSignal : BasePropertyChanged, ICanSignal
    {
        private int identifier;
        private bool isExtended;
        private byte startBit;
        private byte length;
        private byte dataLengthCode = 8;
        private ByteOrder byteOrder;
        private DataFormat dataFormat;
        private double scale = 1.0;
        private double offset;
        private double minimum;
        private double maximum;
        private MultiplexorType multiplexorType;
        private float? multiplexor;
        private bool isEncrypted;

        /// <summary>
        /// The value of a raw 32-bit channel word as sent by the unit (the bits of a single-precision
        /// number), as invariant-culture text.
        /// </summary>
        public static string ConvertMelmevoUnits(int raw) =>
            System.BitConverter.ToSingle(System.BitConverter.GetBytes(raw), 0).ToString("R", System.Globalization.CultureInfo.InvariantCulture);

        public string Name { get; set; } = string.Empty;

        public string Units { get; set; } = string.Empty;

        public int Identifier { get => this.identifier; set { this.identifier = value; this.RaisePropertyChanged(); } }

        public bool IsExtended { get => this.isExtended; set { this.isExtended = value; this.RaisePropertyChanged(); } }

        public byte StartBit { get => this.startBit; set { this.startBit = value; this.RaisePropertyChanged(); } }

        public byte Length { get => this.length; set { this.length = value; this.RaisePropertyChanged(); } }

        /// <summary>Gets or sets the number of data bytes of the frame.</summary>
        public byte DataLengthCode { get => this.dataLengthCode; set { this.dataLengthCode = value; this.RaisePropertyChanged(); } }

        public ByteOrder ByteOrder { get => this.byteOrder; set { this.byteOrder = value; this.RaisePropertyChanged(); } }

        public DataFormat DataFormat { get => this.dataFormat; set { this.dataFormat = value; this.RaisePropertyChanged(); } }

        public double Scale { get => this.scale; set { this.scale = value; this.RaisePropertyChanged(); } }

        public double Offset { get => this.offset; set { this.offset = value; this.RaisePropertyChanged(); } }

        public double Minimum { get => this.minimum; set { this.minimum = value; this.RaisePropertyChanged(); } }

        public double Maximum { get => this.maximum; set { this.maximum = value; this.RaisePropertyChanged(); } }

        public MultiplexorType MultiplexorType { get => this.multiplexorType; set { this.multiplexorType = value; this.RaisePropertyChanged(); } }

        /// <summary>Gets or sets the multiplexer value for which this signal is present.</summary>
        public float? Multiplexor { get => this.multiplexor; set { this.multiplexor = value; this.RaisePropertyChanged(); } }

        public bool IsEncrypted { get => this.isEncrypted; set { this.isEncrypted = value; this.RaisePropertyChanged(); } }

        /// <summary>Gets or sets the units the signal may be scaled to, with their scale and offset.</summary>
        public List<Tuple<ObdUnitTypes, double, double>> AvailableScaledUnits { get; set; }

        public override string ToString() => this.Name;
    }
}
