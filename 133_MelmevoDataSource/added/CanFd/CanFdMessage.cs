using System.Collections.Generic;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.DataSource.CanFd
{
    public class CanFdMessage : ICanFdMessage
    {
        public uint MessageId { get; set; }

        public bool IsExtended { get; set; }

        public string MessageName { get; set; }

        public uint MessageSize { get; set; } = 8;

        public string Transmitter { get; set; }

        public string Comment { get; set; }

        public IList<ICanFdSignal> Signals { get; set; } = new List<ICanFdSignal>();

        public IList<ICanAttribute> Attributes { get; set; }
    }
}
