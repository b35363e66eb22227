// Stand-in for Microsoft Solver Foundation (Microsoft.Solver.Foundation.dll): Set, whose members are the index
// values of the parameter data bound over it.
using System.Collections.Generic;

namespace Microsoft.SolverFoundation.Services
{
    public class Set
    {
        public Set(Domain domain, string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal List<double> Members { get; } = new List<double>();
    }
}
