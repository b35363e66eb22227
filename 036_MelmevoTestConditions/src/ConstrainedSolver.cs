/*
 * Fits coast-down coefficients with the aerodynamic CdAp term held at a given value, using the
 * CoastdownSaeJ2263 routines, and filters outlier samples against a fitted model. Solve records
 * failures in HasError and LastError, which stay set until ClearError is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.LapTiming.Corrections;

namespace Melmevo.TestConditions
{
    class ConstrainedSolver : ISolver
    {
        public void Solve(IEnumerable<Sample> samples, MelmevoChannel windSpeedKmh, MelmevoChannel yaw, MelmevoChannel force, double rollingWeightPounds, double CdAp, out double[] solution, bool legacyMode)
        {
            samples = CoastdownSaeJ2263.AddForceChannel(samples, rollingWeightPounds);
            // The given CdAp goes into the coefficient set up, and Mlr is called with false here,
            // unlike the standard solver.
            CoastdownSaeJ2263.CalculateCoefficients(samples, windSpeedKmh, yaw, 8, CdAp, out double[,] abMatrix);

            if (!CoastdownSaeJ2263.Mlr(samples, abMatrix, force, false, out solution, legacyMode))
            {
                HasError = true;
                LastError = "Unable to generate co-efficients";
            }

            // The fitted terms are copied into an eight-element array, then entries 3 to 6 are
            // shifted up one place so CdAp can sit at index 3. The loop runs from 7 down to 4 so
            // each value is read before it is overwritten. Example: [s0,s1,s2,s3,s4,s5,s6,s7]
            // becomes [s0,s1,s2,CdAp,s3,s4,s5,s6].
            double[] tempSolution = new double[8];
            for (int n = 0; n < solution.Length; ++n)
            {
                tempSolution[n] = solution[n];
            }

            solution = new double[8];

            for (int n = 0; n < solution.Length; ++n)
            {
                solution[n] = tempSolution[n];
            }

            for (int n = 7; n >= 4; --n)
            {
                solution[n] = solution[n - 1];
            }

            solution[3] = CdAp;
        }

        public IEnumerable<Sample> Filter(IEnumerable<Sample> samples, MelmevoChannel windSpeedKmh, MelmevoChannel yaw, MelmevoChannel force, double CdAp, double[] constants)
        {
            double[] forceError = new double[samples.Count()];

            int n = 0;
            double averageError = 0;
            foreach (Sample sample in samples)
            {
                // The residual is the measured force plus CdAp times the squared wind speed, where
                // the speed is scaled by SpeedConstants.KilometresPerHourToMetresPerSecond, minus
                // the Drag and MechDrag model terms for this sample.
                forceError[n] = (sample.CanChannels.Channels.Find(c => c.Equals(force)).Value + CdAp * Math.Pow(sample.CanChannels.Channels.Find(c => c.Equals(windSpeedKmh)).Value * SpeedConstants.KilometresPerHourToMetresPerSecond, 2) - (CoastdownSaeJ2263.Drag(4, constants, 3, sample.CanChannels.Channels.Find(c => c.Equals(windSpeedKmh)).Value, sample.CanChannels.Channels.Find(c => c.Equals(yaw)).Value) + CoastdownSaeJ2263.MechDrag(2, constants, sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value)));
                averageError += forceError[n];

                ++n;
            }
            averageError /= n;

            double sd = 0;
            for (int p = 0; p < n; ++p)
            {
                sd += Math.Pow(forceError[p] - averageError, 2);
            }
            sd = Math.Sqrt(sd / (n - 1));
            n = 0;

            // Because this is an iterator, nothing runs until the result is enumerated. The
            // samples are then enumerated for Count and twice more, so they must give the same
            // sequence each time.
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
