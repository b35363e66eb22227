using System.Collections.Generic;

namespace Melmevo.DataSource.CanFd.Interfaces
{
    /// <summary>
    /// A signal of a CAN (FD) message as a DBC file describes it.
    /// </summary>
    public interface ICanFdSignal : ICanAttributeList
    {
        string SignalName { get; set; }

        /// <summary>Gets or sets the "M" (multiplexer), "m&lt;n&gt;" (multiplexed) or empty indicator.</summary>
        string MultiplexerIndicator { get; set; }

        uint MultiplexerSwitchValue { get; set; }

        uint StartBit { get; set; }

        uint SignalSize { get; set; }

        ByteOrder ByteOrder { get; set; }

        DataFormat ValueType { get; set; }

        double Factor { get; set; }

        double Offset { get; set; }

        double Minimum { get; set; }

        double Maximum { get; set; }

        string Unit { get; set; }

        string Receiver { get; set; }

        string Comment { get; set; }

        IList<ICanValueDescription> ValueDescriptions { get; }
    }
}
