using Melmevo.Core;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;

namespace Melmevo.TestConditions
{
    //Code written in conformance to document "CoastDownABNT_NBR.pdf"
    /// <summary>
    /// Class for determine coefficients Fo & F2 in ABNT NBR NORM
    /// </summary>
    public class CoastDownABNT_NBR
    {
        /// <summary>
        /// Determines the F0 (as a function of Fixed losses + tire pressure losses) and F2 (Aerodynamic Losses)
        /// </summary>
        /// <param name="SpeedKmhAndTimeSecondsList">List of Average Speeds Kmh in corresponding list of times (seconds).</param>
        /// <param name="effectiveWeightInKg">The effective weight of the vehicle.</param>
        /// <param name="f0">The calculated F0 value (in N)</param>
        /// <param name="f2">The calculated F2 value (in N / (km/h) ²)</param>
        public static void DetermineCoEfficients(List<Tuple<double, double>> SpeedKmhAndTimeSecondsList, double effectiveWeightInKg, out double f0, out double f2)
        {            
            double sumSpeedKmhH = 0;
            double sumSpeedMeanKmh = 0;
            double sumSpeedMeanKmh2 = 0; 
            double sumSpeedMeanKmh4 = 0;
            double sumMultipleAllVariable = 0;
            // Each pair of neighbouring readings gives one interval, so n readings produce n - 1
            // points and fewer than two readings leave every sum at 0.
            for (int i = 0; i < (SpeedKmhAndTimeSecondsList.Count - 1); i++)
            {                                
                // Deceleration in m/s² over the interval; the time step is rounded to 3 decimals,
                // and identical times divide by zero.
                double speedKmhH = (SpeedKmhAndTimeSecondsList[i].Item1 - SpeedKmhAndTimeSecondsList[i + 1].Item1) / (3.6 * Math.Round((SpeedKmhAndTimeSecondsList[i + 1].Item2 - SpeedKmhAndTimeSecondsList[i].Item2), 3));
                // Mean speed of the interval in m/s; for example, 100 and 90 km/h give 190 / 7.2 ≈
                // 26.4 m/s.
                double speedMeanKmh = (SpeedKmhAndTimeSecondsList[i + 1].Item1 + SpeedKmhAndTimeSecondsList[i].Item1) / 7.2;
                //Divided by 3.6f then multipled by 2 == 7.2.
                double speedMeanKmh2 = speedMeanKmh * speedMeanKmh;
                double speedMeanKmh4 = speedMeanKmh2 * speedMeanKmh2;
                double multipleAllVariable = speedKmhH * speedMeanKmh2;
                sumSpeedKmhH += speedKmhH;
                sumSpeedMeanKmh += speedMeanKmh;
                sumSpeedMeanKmh2 += speedMeanKmh2;
                sumSpeedMeanKmh4 += speedMeanKmh4;
                sumMultipleAllVariable += multipleAllVariable;
            }
            int nominalValueForN = SpeedKmhAndTimeSecondsList.Count - 1;
            //Determinas Fo & F2
            f0 = (((sumSpeedMeanKmh4 * sumSpeedKmhH) - (sumSpeedMeanKmh2 * sumMultipleAllVariable)) / ((nominalValueForN * sumSpeedMeanKmh4) - (sumSpeedMeanKmh2 * sumSpeedMeanKmh2))) * effectiveWeightInKg;
            f2 = (((nominalValueForN * sumMultipleAllVariable) - (sumSpeedMeanKmh2 * sumSpeedKmhH)) / ((nominalValueForN * sumSpeedMeanKmh4) - (sumSpeedMeanKmh2 * sumSpeedMeanKmh2))) * effectiveWeightInKg;
        }       
    }
}
