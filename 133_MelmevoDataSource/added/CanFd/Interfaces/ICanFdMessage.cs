using System.Collections.Generic;

namespace Melmevo.DataSource.CanFd.Interfaces
{
    /// <summary>
    /// A CAN (FD) message (frame) of a DBC file.
    /// </summary>
    public interface ICanFdMessage : ICanAttributeList
    {
        uint MessageId { get; set; }

        bool IsExtended { get; set; }

        string MessageName { get; set; }

        /// <summary>Gets or sets the data length in bytes.</summary>
        uint MessageSize { get; set; }

        string Transmitter { get; set; }

        string Comment { get; set; }

        IList<ICanFdSignal> Signals { get; set; }
    }
}
