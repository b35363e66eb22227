// Stand-in for Microsoft Solver Foundation (Microsoft.Solver.Foundation.dll): Rational, kept as a double.
namespace Microsoft.SolverFoundation.Common
{
    public struct Rational
    {
        private readonly double value;

        private Rational(double value)
        {
            this.value = value;
        }

        public static implicit operator Rational(double value) => new Rational(value);

        public double ToDouble() => value;
    }
}
