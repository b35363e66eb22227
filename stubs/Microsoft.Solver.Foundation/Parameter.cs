// Stand-in for Microsoft Solver Foundation (Microsoft.Solver.Foundation.dll): Parameter, data bound from objects
// and indexed by the members of a set.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SolverFoundation.Services
{
    public class Parameter
    {
        private readonly Set[] indexSets;
        private readonly Dictionary<double, double> values = new Dictionary<double, double>();

        public Parameter(Domain domain, string name, params Set[] indexSets)
        {
            Name = name;
            this.indexSets = indexSets;
        }

        public string Name { get; }

        public Term this[Term index] => new Term(() => values[index.Evaluate()]);

        /// <summary>
        /// Reads each object's value property and its index property; the index values become the set's members.
        /// </summary>
        public void SetBinding(IEnumerable binding, string valueField, params string[] indexFields)
        {
            if (indexSets.Length != 1 || indexFields.Length != 1)
            {
                throw new NotSupportedException("Only parameters over one set are supported.");
            }
            values.Clear();
            indexSets[0].Members.Clear();
            foreach (object item in binding)
            {
                double index = Convert.ToDouble(item.GetType().GetProperty(indexFields[0]).GetValue(item));
                double value = Convert.ToDouble(item.GetType().GetProperty(valueField).GetValue(item));
                if (values.ContainsKey(index))
                {
                    throw new InvalidOperationException($"Parameter {Name} has two values for index {index}.");
                }
                values.Add(index, value);
                indexSets[0].Members.Add(index);
            }
        }
    }
}
