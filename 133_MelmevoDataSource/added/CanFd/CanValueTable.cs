using System.Collections.Generic;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.DataSource.CanFd
{
    public class CanValueTable : ICanValueTable
    {
        public CanValueTable(string name, IEnumerable<ICanValueDescription> entries)
        {
            this.Name = name;
            this.Entries = new List<ICanValueDescription>(entries ?? new ICanValueDescription[0]);
        }

        public string Name { get; set; }

        public IList<ICanValueDescription> Entries { get; }
    }
}
