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
            Vector<double> step = start.Map(x => Math.Max(Math.Abs(x) * 0.1, 0.1));
            MinimizationResult result = new NelderMeadSimplex(1e-12, 100000).FindMinimum(ObjectiveFunction.Value(goal), start, step);
            goal(result.MinimizingPoint);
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
                return Math.Asin(Math.Max(-1, Math.Min(1, s)));
            }
            if (low)
            {
                return Math.Sqrt(Math.Max(0, value - domain.Min));
            }
            return high ? Math.Sqrt(Math.Max(0, domain.Max - value)) : value;
        }
    }
}
