using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Melmevo.DataSource.Can
{
    /// <summary>
    /// A CAN frame (message) being edited: its identifier, size and signals.
    /// </summary>
    public interface IDataFrame : INotifyPropertyChanged, ICloneable
    {
        string Name { get; set; }

        uint Identifier { get; set; }

        bool IsExtended { get; set; }

        /// <summary>Gets or sets the number of data bytes.</summary>
        int DataLengthCode { get; set; }

        /// <summary>Gets or sets whether the frame is sent as CAN FD (flexible data rate).</summary>
        bool IsFlexibleDataRate { get; set; }

        ObservableCollection<IDataSignal> ContainedSignals { get; }
    }
}
