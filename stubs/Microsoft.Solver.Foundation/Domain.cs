// Stand-in for Microsoft Solver Foundation (Microsoft.Solver.Foundation.dll): Domain, the range a decision may take.
using Microsoft.SolverFoundation.Common;

namespace Microsoft.SolverFoundation.Services
{
    public sealed class Domain
    {
        private Domain(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public static Domain Real { get; } = new Domain(double.NegativeInfinity, double.PositiveInfinity);

        public static Domain RealNonnegative { get; } = new Domain(0, double.PositiveInfinity);

        public static Domain RealRange(Rational min, Rational max) => new Domain(min.ToDouble(), max.ToDouble());

        internal double Min { get; }

        internal double Max { get; }
    }
}
