using System;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// A ratio of two whole numbers, e.g. an aspect ratio (4/3) or a frame rate (30000/1001).
    /// The default value is 0/0.
    /// </summary>
    public struct Fraction
    {
        public Fraction(int numerator, int denominator = 1)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public int Numerator { get; }

        public int Denominator { get; }

        public static Fraction operator *(Fraction a, Fraction b)
        {
            return new Fraction(a.Numerator * b.Numerator, a.Denominator * b.Denominator);
        }

        public static explicit operator double(Fraction f)
        {
            return (double)f.Numerator / f.Denominator;
        }

        public override string ToString()
        {
            return Numerator + "/" + Denominator;
        }
    }
}
