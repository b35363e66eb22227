using Microsoft.SolverFoundation.Services;
using System.Collections.Generic;
using System.Linq;
using static System.Math;

namespace Melmevo.Maths
{
    public class TanHBestFit : NonLinearBestFitCurve
    {
        public TanHBestFit(List<Point> points) : base(points)
        {
        }

        /// <summary>
        /// A new list is built on each read, so Solve must read it only once to keep the decisions
        /// and the final values on the same instances.
        /// </summary>
        protected override List<CoEfficient> CoEfficientsUsed
        {
            get
            {
                double Intercept = Points.Intercept();
                double slope = Points.Slope();
                // The mean of Y is the starting guess for the offset c1.
                double c1 = Points.Select(c => c.Y).Average();
                // With 4 points and slope 0.5, this gives a start of 4 * 0.5 / 2 = 1.
                double coEfficient2 = Points.Length * slope / 2;
                // This start value is used for c4 and must fall inside its -1 to 1 range; for
                // example, slope 0.1 gives about -0.314.
                double c3Deg = -PI * slope;
                double coEfficient3 = -(c3Deg) * Points.Length / 2;
                return new List<CoEfficient>()
                {
                    // This is the Y offset for the hyperbolic tangent curve
                    //CoEfficient 1 is IDL reference [0]
                    new CoEfficient("c1",Domain.Real,c1),

                    // This is the Amplitude Multiplier     
                    //CoEfficient 2 is IDL reference [1]
                    new CoEfficient("c2",Domain.Real, coEfficient2),

                    // This is the X offset for the curve       
                    //CoEfficient 3 is IDL reference [2]
                    new CoEfficient("c3",Domain.Real,coEfficient3),

                    /* This is the frequency multiplier of the curve       */
                    /* Setting this to a negatvie value will flip the hyoerbolic tangent curve horizontally */
                    //CoEfficient 4 is IDL reference [3]
                    new CoEfficient("c4",Domain.RealRange(-1,1),c3Deg),
                };
            }
        }

        protected override GoalKind GoalType => GoalKind.Minimize;

        /// <summary>
        /// Sum of squared residuals over every X, using the formula y = c1 + c2 * tanh(c3 + c4 *
        /// x).
        /// </summary>
        protected override Term GoalFormula(Set pointsSet, Parameter points, List<Decision> decisions)
        {
            return Model.Sum(Model.ForEach(pointsSet, x =>
            {
                return Model.Power((points[x] - (decisions[0] + decisions[1] * Model.Tanh((decisions[2] + decisions[3] * x)))), 2);
            }));
        }

        protected override bool AddConstraint(Set pointsXSet, Parameter points, List<Decision> decisions, out Term constraint)
        {
            constraint = null;
            return false;
        }

        public override double GetY(double X)
        {
            // Coefficients are read in the order of CoEfficientsUsed: c1, c2, c3, c4.
            return FinalCoefficientValues[0] + FinalCoefficientValues[1] * Tanh(FinalCoefficientValues[2] + FinalCoefficientValues[3] * X);
        }
    }
}
