using System.Collections.Generic;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.DataSource.CanFd
{
    public class CanFdSignal : ICanFdSignal
    {
        public string SignalName { get; set; }

        public string MultiplexerIndicator { get; set; } = string.Empty;

        public uint MultiplexerSwitchValue { get; set; }

        public uint StartBit { get; set; }

        public uint SignalSize { get; set; }

        public ByteOrder ByteOrder { get; set; }

        public DataFormat ValueType { get; set; }

        public double Factor { get; set; } = 1.0;

        public double Offset { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public string Unit { get; set; } = string.Empty;

        public string Receiver { get; set; }

        public string Comment { get; set; }

        public IList<ICanValueDescription> ValueDescriptions { get; } = new List<ICanValueDescription>();

        public IList<ICanAttribute> Attributes { get; set; }
    }
}
