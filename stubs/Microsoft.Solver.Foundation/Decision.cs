// Stand-in for Microsoft Solver Foundation (Microsoft.Solver.Foundation.dll): Decision, a value the solver chooses.
using System.Collections;
using Microsoft.SolverFoundation.Common;

namespace Microsoft.SolverFoundation.Services
{
    public class Decision : Term
    {
        private IEnumerable binding;
        private string bindingProperty;

        public Decision(Domain domain, string name) : base(null)
        {
            Domain = domain;
            Name = name;
            Evaluate = () => Value;
        }

        public string Name { get; }

        internal Domain Domain { get; }

        internal double? InitialValue { get; private set; }

        /// <summary>The value being tried while solving, then the solved value.</summary>
        internal double Value { get; set; }

        public void SetInitialValue(Rational value)
        {
            InitialValue = value.ToDouble();
        }

        /// <summary>The solved value is written to this property of each object when decisions are propagated.</summary>
        public void SetBinding(IEnumerable binding, string propertyName)
        {
            this.binding = binding;
            bindingProperty = propertyName;
        }

        public double ToDouble() => Value;

        internal void Propagate()
        {
            if (binding == null)
            {
                return;
            }
            foreach (object item in binding)
            {
                item.GetType().GetProperty(bindingProperty).SetValue(item, Value);
            }
        }
    }
}
