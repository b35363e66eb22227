using System.Collections.Generic;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.DataSource.CanFd
{
    public class CanNode : ICanNode
    {
        public CanNode(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }

        public string Comment { get; set; }

        public IList<ICanAttribute> Attributes { get; set; }
    }
}
