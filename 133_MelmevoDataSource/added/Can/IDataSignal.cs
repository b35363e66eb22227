using System;
using System.ComponentModel;

namespace Melmevo.DataSource.Can
{
    /// <summary>
    /// A signal of a CAN frame being edited; StartBit is the position of its least significant bit.
    /// </summary>
    public interface IDataSignal : INotifyPropertyChanged, ICloneable
    {
        string Name { get; set; }

        string Units { get; set; }

        int StartBit { get; set; }

        int Length { get; set; }

        ByteOrder ByteOrder { get; set; }

        DataFormat DataFormat { get; set; }

        double Scale { get; set; }

        double Offset { get; set; }

        double Minimum { get; set; }

        double Maximum { get; set; }

        MultiplexorType MultiplexorType { get; set; }

        uint? Multiplexor { get; set; }

        IDataSignal Copy();
    }
}
