/*
 * Fits coast-down coefficients with all eight terms solved freely, using the CoastdownSaeJ2263
 * routines, and filters outlier samples against the fitted model. A failed fit sets HasError and
 * LastError until ClearError is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.LapTiming.Corrections;

namespace Melmevo.TestConditions
{
    class StandardSolver : ISolver
    {
        public void Solve(IEnumerable<Sample> samples, MelmevoChannel windSpeedKmh, MelmevoChannel yaw, MelmevoChannel force, double rollingWeightPounds, double cdAp, out double[] solution, bool legacyMode)
        {
            samples = CoastdownSaeJ2263.AddForceChannel(samples, rollingWeightPounds);
            // No CdAp is passed to the coefficient setup and Mlr is called with true, so the
            // solution is returned as Mlr produced it, with no re-ordering.
            CoastdownSaeJ2263.CalculateCoefficients(samples, windSpeedKmh, yaw, 8, null, out double[,] abMatrix);

            if (!CoastdownSaeJ2263.Mlr(samples, abMatrix, force, true, out solution, legacyMode))
            {
                HasError = true;
                LastError = "Unable to generate co-efficients";
            }
        }

        public IEnumerable<Sample> Filter(IEnumerable<Sample> samples, MelmevoChannel windSpeedKmh, MelmevoChannel yaw, MelmevoChannel force, double CdAp, double[] constants)
        {
            double[] forceError = new double[samples.Count()];

            int n = 0;
            double averageError = 0;
            foreach (Sample sample in samples)
            {
                // The residual is the measured force minus the Drag and MechDrag model terms for
                // this sample.
                forceError[n] = (sample.CanChannels.Channels.Find(c => c.Equals(force)).Value - (CoastdownSaeJ2263.Drag(4, constants, 3, sample.CanChannels.Channels.Find(c => c.Equals(windSpeedKmh)).Value, sample.CanChannels.Channels.Find(c => c.Equals(yaw)).Value) + CoastdownSaeJ2263.MechDrag(2, constants, sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value)));
                averageError += forceError[n];

                ++n;
            }
            averageError /= n;

            double sd = 0;
            for (int p = 0; p < n; ++p)
            {
                sd += Math.Pow(forceError[p] - averageError, 2);
            }
            // Uses the sample standard deviation, dividing by n - 1. A sample is kept when its
            // residual is within three standard deviations of the mean residual. Example: mean 0
            // and sd 5 keep residuals strictly between -15 and 15.
            sd = Math.Sqrt(sd / (n - 1));
            n = 0;

            foreach (Sample sample in samples)
            {
                if (Math.Abs(forceError[n] - averageError) < 3 * sd)
                {
                    yield return sample;
                }
                ++n;
            }
        }

        public bool HasError { get; private set; }

        public string LastError { get; private set; }

        public void ClearError()
        {
            HasError = false;
            LastError = null;
        }
    }
}
