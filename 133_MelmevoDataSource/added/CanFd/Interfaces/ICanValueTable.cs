using System.Collections.Generic;

namespace Melmevo.DataSource.CanFd.Interfaces
{
    /// <summary>
    /// A named table of value descriptions.
    /// </summary>
    public interface ICanValueTable
    {
        string Name { get; set; }

        IList<ICanValueDescription> Entries { get; }
    }
}
