using Microsoft.SolverFoundation.Services;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Maths
{
    /// <summary>
    /// Base clase for using non linear best fit cuves. This will implement the fitting and solving
    /// of the non linear best fit equations. 
    /// Inheriting classes should provide the CoEfficients, Goal formula and constraint
    /// </summary>
    public abstract class NonLinearBestFitCurve
    {
        /// <summary>
        /// Copied from the caller's list in the constructor, so later changes to that list do not
        /// affect the fit.
        /// </summary>
        private Point[] points;

        /// <summary>
        /// Stays null until Solve completes; GetY in a derived class reads it, so Solve must run
        /// before any Y is asked for.
        /// </summary>
        private List<double> finalCoefficientValues;

        protected Point[] Points => points;

        protected List<double> FinalCoefficientValues => finalCoefficientValues;

        // Declare children sections which will be solved 
        protected abstract List<CoEfficient> CoEfficientsUsed { get; }

        /// <summary>
        /// Comes before the goal is added; the solver minimises or maximises the term from
        /// GoalFormula according to this.
        /// </summary>
        protected abstract GoalKind GoalType { get; }

        protected abstract Term GoalFormula(Set pointsXSet, Parameter points, List<Decision> decisions);

        protected abstract bool AddConstraint(Set pointsXSet, Parameter points, List<Decision> decisions, out Term constraint);

        public abstract double GetY(double X);

        public NonLinearBestFitCurve(List<Point> points)
        {
            this.points = points.ToArray();
        }

        /// <summary>
        /// Solves the non linear equation
        /// </summary>
        public void Solve()
        {
            SolverContext context = SolverContext.GetContext();
            Model model = context.CreateModel();

            try
            {
                //Create to parameters for the inputs

                Set pointXSet = new Set(Domain.RealNonnegative, "pointX");

                Parameter points = new Parameter(Domain.Real, "points", pointXSet);
                // Binds each point's Y as the parameter value, indexed by its X, so the X values
                // act as set members and duplicates of X may collide.
                points.SetBinding(this.points, "Y", "X");
                model.AddParameters(points);

                List<CoEfficient> descision = CoEfficientsUsed;
                // Create all the decisions
                foreach (CoEfficient c in descision)
                {
                    // Decisions are added in the same order as CoEfficientsUsed, so index 0 in
                    // model.Decisions matches the first coefficient.
                    model.AddDecision(c.Descision);
                }

                Term constraint;
                // The constraint is added only when the derived class returns true; a null term is
                // never passed to the model.
                if (AddConstraint(pointXSet, points, model.Decisions.ToList(), out constraint))
                {
                    model.AddConstraint("constraint1", constraint);
                }

                // Define the goal
                model.AddGoal("goal", GoalType, GoalFormula(pointXSet, points, model.Decisions.ToList()));

                // Solve the model.
                context.Solve();

                // Read results back into our objects' properties.
                context.PropagateDecisions();
                // PropagateDecisions writes each result into its CoEfficient through the binding,
                // and the values are then copied in coefficient order.
                finalCoefficientValues = descision.Select(c=> c.FinalValue).ToList();
            }
            finally
            {
                // Clears the shared context model even when solving throws, so the next Solve can
                // create a new model.
                context.ClearModel();
            }
        }

        /// <summary>
        /// Starts from the start X value and adds the interval until equals or less than end X value.
        /// At each point it will calculates the Y value.
        /// </summary>
        /// <param name="start">Start of x value</param>
        /// <param name="end">End of x value</param>
        /// <param name="interval">Step between x values</param>
        public List<Point> GetCurveOfBestFit(double start, double end, double interval)
        {
            List<Point> curveBestFit = new List<Point>();

            // Decimal stepping avoids rounding drift, so with start 0, end 1 and interval 0.1 the
            // end value 1 is included. A zero or negative interval never ends the loop.
            for (decimal x = (decimal)start; x <= (decimal)end; x += (decimal)interval)
            {
                curveBestFit.Add(new Point((double)x, GetY((double)x)));
            }
            return curveBestFit;
        }
    }
}
