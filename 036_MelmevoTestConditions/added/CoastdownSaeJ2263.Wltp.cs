using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// The WLTP coastdown's use of the SAE J2263 solver (159): the runs keep which way they went
    /// (east or west, north or south), so that the road's pitch that way can be taken out of
    /// each second's speed loss before the coefficients are fitted; the solve takes the
    /// pressure in inches of mercury and the masses in kilograms.
    /// </summary>
    public static partial class CoastdownSaeJ2263
    {
        /// <summary>The name of the reduced samples' channel that holds the way the run went (+1 east or north, -1 west or south).</summary>
        internal const string OrientationChannelName = "Orientation";

        /// <summary>The east part of a compass heading in degrees: 1 due east, -1 due west, 0 north or south.</summary>
        public static double EastValue(double headingDegrees) => Math.Sin(headingDegrees * Math.PI / 180.0);

        /// <summary>The north part of a compass heading in degrees: 1 due north, -1 due south, 0 east or west.</summary>
        public static double NorthValue(double headingDegrees) => Math.Cos(headingDegrees * Math.PI / 180.0);

        /// <summary>
        /// The run reduced to one point a second (see the three-argument form), each point also
        /// holding the way the run went: the mean east (or, with the track north-south, north)
        /// part of its headings.
        /// </summary>
        public static IEnumerable<Sample> ReduceRunData(IEnumerable<Sample> data, MelmevoChannel windSpeedKmh, MelmevoChannel windDirection, bool eastWestOrientation)
        {
            var headings = data.Select(s => s.StandardChannels?.Channels.Find(c => c.StandardChannel == VBoxChannel.Heading)).Where(c => c != null).ToList();
            double orientation = headings.Count == 0 ? 0 : headings.Average(c => eastWestOrientation ? EastValue(c.Value) : NorthValue(c.Value));
            foreach (var sample in ReduceRunData(data, windSpeedKmh, windDirection))
            {
                sample.CanChannels.Channels.Add(new MelmevoChannel(OrientationChannelName, orientation));
                yield return sample;
            }
        }

        /// <summary>
        /// Fits the coefficients as the SAE J2263 solve does. With the gravitational drag applied,
        /// the part of each second's speed loss that the road's pitch makes (g sin(pitch), pitch in
        /// degrees, climbing positive, the north-or-east way's pitch for a run that went that way)
        /// is taken out first. The pressure is in inches of mercury and the masses in kilograms.
        /// The flag after the pitches is passed false by its only caller and changes nothing.
        /// </summary>
        public static void Solve(IEnumerable<Sample> samples, MelmevoChannel windSpeedKmh, MelmevoChannel windDircetion, MelmevoChannel force,
            CoastdownSolverType solverType, bool applyGravitationalDrag, double northOrEastWayPitchDegrees, double southOrWestWayPitchDegrees, bool unusedOption,
            double temperatureDegreesC, double pressureInHg, double areaSquareMetres, double dragCoefficient,
            bool checkInitialRequired, bool filterRequired, bool checkLimitsRequired, bool checkFinalRequired, CorrectToStandard correctValues,
            double rollingWeightKg, double correctedWeightKg, double testWeightKg,
            out double aMechKg, out double bMechKgPerKmh, out double cMechKgPerKmhSqr, out double cAeroKgPerKmhSqr, out double cTotalKgPerKmhSqr, out double cD,
            bool legacyMode = false)
        {
            var points = samples.ToList();
            if (applyGravitationalDrag)
            {
                foreach (var point in points)
                {
                    var orientation = point.CanChannels.Channels.Find(c => c.Name == OrientationChannelName);
                    var speedDelta = point.CanChannels.Channels.Find(c => c.Name == "Speed_delta");
                    if (orientation == null || speedDelta == null)
                    {
                        continue;
                    }
                    double pitch = orientation.Value > 0 ? northOrEastWayPitchDegrees : southOrWestWayPitchDegrees;
                    speedDelta.Value -= AccelerationConstants.DefaultGToMetresPerSecondSquared * Math.Sin(pitch * Math.PI / 180.0) * 3.6;
                }
            }
            double pressurekPa = pressureInHg / PressureConstants.PsiToInHg * PressureConstants.PsiToKiloPascal;
            Solve(points, windSpeedKmh, windDircetion, force, solverType, temperatureDegreesC, pressurekPa, areaSquareMetres, dragCoefficient,
                checkInitialRequired, filterRequired, checkLimitsRequired, checkFinalRequired, correctValues,
                rollingWeightKg * MassConstants.KilogramsToPounds, correctedWeightKg * MassConstants.KilogramsToPounds, testWeightKg * MassConstants.KilogramsToPounds,
                out aMechKg, out bMechKgPerKmh, out cMechKgPerKmhSqr, out cAeroKgPerKmhSqr, out cTotalKgPerKmhSqr, out cD, legacyMode);
        }
    }
}
