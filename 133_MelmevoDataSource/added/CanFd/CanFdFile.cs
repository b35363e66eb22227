using System.Collections.Generic;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.DataSource.CanFd
{
    public class CanFdFile : ICanFdFile
    {
        public bool IsCanFd { get; set; }

        public IList<ICanNode> Nodes { get; set; } = new List<ICanNode>();

        public IList<ICanValueTable> ValueTables { get; } = new List<ICanValueTable>();

        public IList<ICanFdMessage> Messages { get; } = new List<ICanFdMessage>();

        public IList<ICanEnvironmentVariable> EnvironmentVariables { get; } = new List<ICanEnvironmentVariable>();

        public IList<string> Comments { get; } = new List<string>();

        public IList<ICanAttribute> Attributes { get; set; } = new List<ICanAttribute>();

        public IList<ICanAttribute> NodeAttributes { get; } = new List<ICanAttribute>();

        public IList<ICanAttribute> MessageAttributes { get; } = new List<ICanAttribute>();

        public IList<ICanAttribute> SignalAttributes { get; } = new List<ICanAttribute>();

        public IList<ICanAttribute> EnvironmentVariableAttributes { get; } = new List<ICanAttribute>();
    }
}
