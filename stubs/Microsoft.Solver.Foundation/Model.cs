// Stand-in for Microsoft Solver Foundation (Microsoft.Solver.Foundation.dll): Model, its decisions, goal and
// the term builders (Sum, ForEach, Power, Tanh).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SolverFoundation.Services
{
    public sealed class Model
    {
        private readonly List<Decision> decisions = new List<Decision>();

        internal Model()
        {
        }

        public IEnumerable<Decision> Decisions => decisions;

        internal List<Term> Constraints { get; } = new List<Term>();

        internal GoalKind GoalKind { get; private set; }

        internal Term Goal { get; private set; }

        public void AddParameters(params Parameter[] parameters)
        {
        }

        public void AddDecision(Decision decision)
        {
            decisions.Add(decision);
        }

        public void AddConstraint(string name, Term constraint)
        {
            Constraints.Add(constraint);
        }

        public void AddGoal(string name, GoalKind goalKind, Term goal)
        {
            GoalKind = goalKind;
            Goal = goal;
        }

        public static Term Sum(params Term[] terms) => new Term(() => terms.Sum(t => t.Evaluate()));

        /// <summary>
        /// The term built for each member of the set; its value is the sum of those terms, as it is used inside Sum.
        /// </summary>
        public static Term ForEach(Set set, Func<Term, Term> body)
        {
            double current = 0;
            Term member = new Term(() => current);
            Term item = body(member);
            return new Term(() =>
            {
                double sum = 0;
                foreach (double value in set.Members)
                {
                    current = value;
                    sum += item.Evaluate();
                }
                return sum;
            });
        }

        public static Term Power(Term value, Term power) => new Term(() => Math.Pow(value.Evaluate(), power.Evaluate()));

        public static Term Tanh(Term value) => new Term(() => Math.Tanh(value.Evaluate()));
    }
}
