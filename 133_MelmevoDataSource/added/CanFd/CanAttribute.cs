using System.Collections.Generic;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.DataSource.CanFd
{
    public class CanAttribute : ICanAttribute
    {
        public CanAttribute(string name, string valueType, IEnumerable<string> definitionValues)
        {
            this.Name = name;
            this.ValueType = valueType;
            this.DefinitionValues = new List<string>(definitionValues ?? new string[0]);
        }

        public string Name { get; set; }

        public string ValueType { get; set; }

        public IList<string> DefinitionValues { get; set; }

        public string Default { get; set; }

        public string Value { get; set; }
    }
}
