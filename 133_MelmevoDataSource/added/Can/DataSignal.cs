using Melmevo.Utilities;

namespace Melmevo.DataSource.Can
{
    public class DataSignal : BasePropertyChanged, IDataSignal
    {
        private string name = string.Empty;
        private string units = string.Empty;
        private int startBit;
        private int length = 8;
        private ByteOrder byteOrder;
        private DataFormat dataFormat;
        private double scale = 1.0;
        private double offset;
        private double minimum;
        private double maximum;
        private MultiplexorType multiplexorType;
        private uint? multiplexor;

        public string Name { get => this.name; set { this.name = value; this.RaisePropertyChanged(); } }

        public string Units { get => this.units; set { this.units = value; this.RaisePropertyChanged(); } }

        public int StartBit { get => this.startBit; set { this.startBit = value; this.RaisePropertyChanged(); } }

        public int Length { get => this.length; set { this.length = value; this.RaisePropertyChanged(); } }

        public ByteOrder ByteOrder { get => this.byteOrder; set { this.byteOrder = value; this.RaisePropertyChanged(); } }

        public DataFormat DataFormat { get => this.dataFormat; set { this.dataFormat = value; this.RaisePropertyChanged(); } }

        public double Scale { get => this.scale; set { this.scale = value; this.RaisePropertyChanged(); } }

        public double Offset { get => this.offset; set { this.offset = value; this.RaisePropertyChanged(); } }

        public double Minimum { get => this.minimum; set { this.minimum = value; this.RaisePropertyChanged(); } }

        public double Maximum { get => this.maximum; set { this.maximum = value; this.RaisePropertyChanged(); } }

        public MultiplexorType MultiplexorType { get => this.multiplexorType; set { this.multiplexorType = value; this.RaisePropertyChanged(); } }

        public uint? Multiplexor { get => this.multiplexor; set { this.multiplexor = value; this.RaisePropertyChanged(); } }

        public IDataSignal Copy() => (DataSignal)this.MemberwiseClone();

        /// <summary>
        /// Takes over every setting of another signal, raising a change for each.
        /// </summary>
        public void Copy(IDataSignal source)
        {
            this.Name = source.Name;
            this.Units = source.Units;
            this.StartBit = source.StartBit;
            this.Length = source.Length;
            this.ByteOrder = source.ByteOrder;
            this.DataFormat = source.DataFormat;
            this.Scale = source.Scale;
            this.Offset = source.Offset;
            this.Minimum = source.Minimum;
            this.Maximum = source.Maximum;
            this.MultiplexorType = source.MultiplexorType;
            this.Multiplexor = source.Multiplexor;
        }

        /// <summary>
        /// A new signal with this one's settings (and none of its listeners).
        /// </summary>
        public object Clone()
        {
            var clone = new DataSignal();
            clone.Copy(this);
            return clone;
        }
    }
}
