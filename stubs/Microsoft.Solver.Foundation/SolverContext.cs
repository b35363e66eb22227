// Stand-in for Microsoft Solver Foundation (Microsoft.Solver.Foundation.dll): SolverContext. Solving hands the
// goal to the Nelder-Mead simplex of MathNet.Numerics; a decision's domain bounds are kept by solving in
// variables mapped onto its range.
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace Microsoft.SolverFoundation.Services
{
    public sealed class SolverContext
    {
        private static readonly SolverContext Context = new SolverContext();

        private Model model;

        private SolverContext()
        {
        }

        public static SolverContext GetContext() => Context;

        public Model CreateModel()
        {
            if (model != null)
            {
                throw new InvalidOperationException("The context already has a model.");
            }
            model = new Model();
            return model;
        }

        public void ClearModel()
        {
            model = null;
        }

        public void Solve()
        {
            if (model?.Goal == null)
            {
                throw new InvalidOperationException("The model has no goal.");
            }
            if (model.Constraints.Count > 0)
            {
                throw new NotSupportedException("Only the bounds of the decision domains are supported as constraints.");
            }
            Decision[] decisions = model.Decisions.ToArray();
            double sign = model.GoalKind == GoalKind.Minimize ? 1 : -1;
            Func<Vector<double>, double> goal = u =>
            {
                for (int i = 0; i < decisions.Length; i++)
                {
                    decisions[i].Value = FromFree(decisions[i].Domain, u[i]);
                }
                return sign * model.Goal.Evaluate();
            };
            Vector<double> start = Vector<double>.Build.Dense(decisions.Length, i => ToFree(decisions[i].Domain, decisions[i].InitialValue ?? 0));
            // The simplex is started again from each result until that no longer improves the goal. Its
            // relative stopping test is made to work on the change from the start by an offset.
            for (int restart = 0; restart < 20; restart++)
            {
                double initial = goal(start);
                double offset = 2 * Math.Max(Math.Abs(initial), 1) - initial;
                Vector<double> step = start.Map(x => Math.Max(Math.Abs(x) * 0.1, 0.1));
                MinimizationResult result = new NelderMeadSimplex(1e-9, 100000).FindMinimum(ObjectiveFunction.Value(u => goal(u) + offset), start, step);
                bool improved = goal(result.MinimizingPoint) < initial - 1e-12 * Math.Max(Math.Abs(initial), 1);
                start = result.MinimizingPoint;
                if (!improved)
                {
                    break;
                }
            }
            goal(start);
        }

        public void PropagateDecisions()
        {
            foreach (Decision decision in model.Decisions)
            {
                decision.Propagate();
            }
        }

        // A bounded range is reached through a sine, a half-bounded one through a square.
        private static double FromFree(Domain domain, double u)
        {
            bool low = !double.IsInfinity(domain.Min), high = !double.IsInfinity(domain.Max);
            if (low && high)
            {
                return domain.Min + (domain.Max - domain.Min) * (Math.Sin(u) + 1) / 2;
            }
            if (low)
            {
                return domain.Min + u * u;
            }
            return high ? domain.Max - u * u : u;
        }

        private static double ToFree(Domain domain, double value)
        {
            bool low = !double.IsInfinity(domain.Min), high = !double.IsInfinity(domain.Max);
            if (low && high)
            {
                double s = 2 * (value - domain.Min) / (domain.Max - domain.Min) - 1;
                // A start on or past a bound is moved inside the range, where the mapping still has a slope.
                return Math.Asin(Math.Max(-0.9, Math.Min(0.9, s)));
            }
            if (low)
            {
                return Math.Sqrt(Math.Max(0, value - domain.Min));
            }
            return high ? Math.Sqrt(Math.Max(0, domain.Max - value)) : value;
        }
    }
}
