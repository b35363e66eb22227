using System;
using System.Collections.Generic;
using Melmevo.Utilities;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A named CAN signal with its units, its frame and where its bits lie in the frame.
    /// </summary>
    public class CanSignal : BasePropertyChanged, ICanSignal
    {
        /// <summary>
        /// The value of a raw 32-bit channel word as sent by the unit (the bits of a single-precision
        /// number), as invariant-culture text.
        /// </summary>
        public static string ConvertMelmevoUnits(int raw) =>
            System.BitConverter.ToSingle(System.BitConverter.GetBytes(raw), 0).ToString("R", System.Globalization.CultureInfo.InvariantCulture);

        public string Name { get; set; } = string.Empty;

        public string Units { get; set; } = string.Empty;

        public int Identifier { get; set; }

        public bool IsExtended { get; set; }

        public byte StartBit { get; set; }

        public byte Length { get; set; }

        /// <summary>Gets or sets the number of data bytes of the frame.</summary>
        public byte DataLengthCode { get; set; } = 8;

        public ByteOrder ByteOrder { get; set; }

        public DataFormat DataFormat { get; set; }

        public double Scale { get; set; } = 1.0;

        public double Offset { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public MultiplexorType MultiplexorType { get; set; }

        /// <summary>Gets or sets the multiplexer value for which this signal is present.</summary>
        public float? Multiplexor { get; set; }

        public bool IsEncrypted { get; set; }

        /// <summary>Gets or sets the units the signal may be scaled to, with their scale and offset.</summary>
        public List<Tuple<ObdUnitTypes, double, double>> AvailableScaledUnits { get; set; }

        public override string ToString() => this.Name;
    }
}
