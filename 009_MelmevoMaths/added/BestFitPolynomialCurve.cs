using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Maths
{
    /// <summary>
    /// The polynomial of a given order that best fits points in the least-squares sense
    /// (y = c0 + c1 x + c2 x² + ...), with the curve's peak, the speed at a share of the peak,
    /// the area under it and points along it.
    /// </summary>
    public class BestFitPolynomialCurve
    {
        private readonly double[] coefficients;
        private readonly double minX;
        private readonly double maxX;

        public BestFitPolynomialCurve(List<Point> points, int order)
        {
            if (points == null || points.Count == 0)
            {
                throw new ArgumentException("No points to fit.", nameof(points));
            }

            minX = points.Min(p => p.X);
            maxX = points.Max(p => p.X);

            // With fewer points than coefficients the order drops to what the points can decide.
            int terms = Math.Min(order, points.Count - 1) + 1;

            // Normal equations (XᵀX) c = Xᵀy, solved by Gaussian elimination with partial pivoting.
            var matrix = new double[terms, terms + 1];
            foreach (Point p in points)
            {
                for (int row = 0; row < terms; row++)
                {
                    for (int col = 0; col < terms; col++)
                    {
                        matrix[row, col] += Math.Pow(p.X, row + col);
                    }
                    matrix[row, terms] += Math.Pow(p.X, row) * p.Y;
                }
            }

            for (int pivot = 0; pivot < terms; pivot++)
            {
                int best = pivot;
                for (int row = pivot + 1; row < terms; row++)
                {
                    if (Math.Abs(matrix[row, pivot]) > Math.Abs(matrix[best, pivot]))
                    {
                        best = row;
                    }
                }
                for (int col = 0; col <= terms; col++)
                {
                    double swap = matrix[pivot, col];
                    matrix[pivot, col] = matrix[best, col];
                    matrix[best, col] = swap;
                }
                for (int row = 0; row < terms; row++)
                {
                    if (row == pivot || matrix[pivot, pivot] == 0)
                    {
                        continue;
                    }
                    double factor = matrix[row, pivot] / matrix[pivot, pivot];
                    for (int col = pivot; col <= terms; col++)
                    {
                        matrix[row, col] -= factor * matrix[pivot, col];
                    }
                }
            }

            coefficients = new double[terms];
            for (int i = 0; i < terms; i++)
            {
                coefficients[i] = matrix[i, i] == 0 ? 0 : matrix[i, terms] / matrix[i, i];
            }
        }

        /// <summary>The curve's value at x.</summary>
        public double CalculateY(double x)
        {
            double y = 0;
            for (int i = coefficients.Length - 1; i >= 0; i--)
            {
                y = (y * x) + coefficients[i];
            }
            return y;
        }

        /// <summary>The highest value of the curve over the fitted points' range, and the x where it is.</summary>
        public double GetPeakY(out double xAtPeak)
        {
            const int steps = 10000;
            xAtPeak = minX;
            double peak = CalculateY(minX);
            for (int i = 1; i <= steps; i++)
            {
                double x = minX + ((maxX - minX) * i / steps);
                double y = CalculateY(x);
                if (y > peak)
                {
                    peak = y;
                    xAtPeak = x;
                }
            }
            return peak;
        }

        /// <summary>
        /// The x before the peak where the curve is the given percentage of its peak: searched back
        /// from the peak (the crossing nearest the peak) or, if not, forward from the start of the
        /// range (the first crossing). NaN when the curve does not reach that value before the peak.
        /// </summary>
        public double CalculateXForPercentageofPeakYBeforeThePeak(double percentage, bool searchBackFromPeak)
        {
            double peak = GetPeakY(out double xAtPeak);
            double target = peak * percentage / 100.0;
            const int steps = 10000;
            double step = (xAtPeak - minX) / steps;
            if (step <= 0)
            {
                return double.NaN;
            }

            for (int i = 0; i < steps; i++)
            {
                double x1 = searchBackFromPeak ? xAtPeak - (step * i) : minX + (step * i);
                double x2 = searchBackFromPeak ? x1 - step : x1 + step;
                double y1 = CalculateY(x1) - target;
                double y2 = CalculateY(x2) - target;
                if (y1 == 0)
                {
                    return x1;
                }
                if ((y1 < 0) != (y2 < 0))
                {
                    return x1 + ((x2 - x1) * y1 / (y1 - y2));
                }
            }
            return double.NaN;
        }

        /// <summary>The area under the curve between two x values (the definite integral).</summary>
        public double GetAreaUnderCurve(double startX, double endX)
        {
            return Integral(endX) - Integral(startX);
        }

        /// <summary>The curve's points from start to end at the interval (end included when it falls on a step).</summary>
        public List<Point> GetCurveOfBestFit(double start, double end, double interval)
        {
            List<Point> curveBestFit = new List<Point>();
            for (decimal x = (decimal)start; x <= (decimal)end; x += (decimal)interval)
            {
                curveBestFit.Add(new Point((double)x, CalculateY((double)x)));
            }
            return curveBestFit;
        }

        private double Integral(double x)
        {
            double sum = 0;
            for (int i = 0; i < coefficients.Length; i++)
            {
                sum += coefficients[i] * Math.Pow(x, i + 1) / (i + 1);
            }
            return sum;
        }
    }
}
