using System.Collections.Generic;

namespace Melmevo.DataSource.CanFd.Interfaces
{
    /// <summary>
    /// An element of a DBC file that holds attribute values.
    /// </summary>
    public interface ICanAttributeList
    {
        IList<ICanAttribute> Attributes { get; set; }
    }
}
