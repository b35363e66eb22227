using System.Collections.Generic;

namespace Melmevo.DataSource.CanFd.Interfaces
{
    /// <summary>
    /// A DBC attribute: its definition (value type and allowed values), default and, on an owner, its value.
    /// </summary>
    public interface ICanAttribute
    {
        string Name { get; set; }

        string ValueType { get; set; }

        IList<string> DefinitionValues { get; set; }

        string Default { get; set; }

        string Value { get; set; }
    }
}
