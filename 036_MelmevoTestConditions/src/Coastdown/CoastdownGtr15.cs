/*
 * Computes a statistical accuracy percentage for a set of repeated measurements. The result is a
 * count-dependent coefficient times the standard deviation times 100, divided by the arithmetic or
 * harmonic mean. It returns null when too few values are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Utilities;

namespace Melmevo.TestConditions.Coastdown
{
    public class CoastdownGtr15
    {
        /// <summary>
        /// Returns null when the clamped count is below startCount or its coefficient is zero.
        /// Otherwise it returns a percentage, or 100 when the mean is zero. Example: five values
        /// with mean 100 and standard deviation 2 give 1.25 × 2 × 100 / 100 = 2.5.
        /// </summary>
        public static double? StatisticalAccuracy(IEnumerable<double> values, int startCount, bool useOldCoefficient = false, bool harmonicAverage = false)
        {
            //UN/ECE Global Technical Regulation N.15, Table 6-5, f(n)
            double[] coefficientsUpdated = new[] { 0, 0, 0, 0,                                  //0, 1, 2, 3
                                                   1.60, 1.25, 1.06, 0.94, 0.85, 0.77, 0.73,    //4, 5, 6, 7, 8, 9, 10
                                                   0.66, 0.64, 0.61, 0.59, 0.57 };              //11, 12, 13, 14, 15
            // Differs from the updated table only at index 3, so three values give a result only
            // when useOldCoefficient is true.
            double[] coefficientsOld = new[] { 0, 0, 0, 2.48,                                   //0, 1, 2, 3
                                               1.60, 1.25, 1.06, 0.94, 0.85, 0.77, 0.73,        //4, 5, 6, 7, 8, 9, 10
                                               0.66, 0.64, 0.61, 0.59, 0.57 };                  //11, 12, 13, 14, 15

            var coefficients = useOldCoefficient ? coefficientsOld : coefficientsUpdated;

            double? ret = null;
            // Counts above 15 clamp to the last index, so any larger set uses 0.57.
            var count = Math.Min(values.Count(), coefficients.Length - 1);
            if (count >= startCount && coefficients[count] != 0)                                //Per 6.3.2 (b), no validation below 4 traverses
            {
                double average = harmonicAverage ? values.HarmonicAverage() : values.Average(); //Use the appropriate average for the test type
                if (average != 0)                                                               //Prevent Divide by 0 error
                {
                    ret = coefficients[count < coefficients.Length ? count : coefficients.Length - 1] * values.StdDev() * 100 / average;
                }
                else
                {
                    ret = 100;
                }
            }
            return ret;						                                                    //Per 6.3.2 (b), No limit for larger number of traverses
        }
    }
}
