// Stand-in for Microsoft Solver Foundation (Microsoft.Solver.Foundation.dll): Term, an expression of decisions,
// parameters and set members that the solver evaluates for the current decision values.
using System;

namespace Microsoft.SolverFoundation.Services
{
    public class Term
    {
        internal Term(Func<double> evaluate)
        {
            Evaluate = evaluate;
        }

        internal Func<double> Evaluate { get; set; }

        public static implicit operator Term(double value) => new Term(() => value);

        public static Term operator +(Term a, Term b) => new Term(() => a.Evaluate() + b.Evaluate());

        public static Term operator -(Term a, Term b) => new Term(() => a.Evaluate() - b.Evaluate());

        public static Term operator *(Term a, Term b) => new Term(() => a.Evaluate() * b.Evaluate());

        public static Term operator /(Term a, Term b) => new Term(() => a.Evaluate() / b.Evaluate());

        public static Term operator -(Term a) => new Term(() => -a.Evaluate());
    }
}
