using System.Collections.Generic;

namespace Melmevo.DataSource.CanFd.Interfaces
{
    /// <summary>
    /// The content of a CAN (FD) database (DBC) file. Its own Attributes are the file's attribute values;
    /// the *Attributes lists hold the attribute definitions per kind of object.
    /// </summary>
    public interface ICanFdFile : ICanAttributeList
    {
        bool IsCanFd { get; set; }

        IList<ICanNode> Nodes { get; set; }

        IList<ICanValueTable> ValueTables { get; }

        IList<ICanFdMessage> Messages { get; }

        IList<ICanEnvironmentVariable> EnvironmentVariables { get; }

        IList<string> Comments { get; }

        IList<ICanAttribute> NodeAttributes { get; }

        IList<ICanAttribute> MessageAttributes { get; }

        IList<ICanAttribute> SignalAttributes { get; }

        IList<ICanAttribute> EnvironmentVariableAttributes { get; }
    }
}
