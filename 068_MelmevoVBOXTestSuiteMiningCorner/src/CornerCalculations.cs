using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// Single shared instance: limits and speed-radius entries set by one caller are seen by every
    /// later caller until replaced.
    /// </summary>
    internal partial class CornerCalculations
    {
        private static CornerCalculations _instance;
        public static CornerCalculations Instance => _instance ?? (_instance = new CornerCalculations());

        private readonly List<CornerLimit> cornerLimits = new List<CornerLimit>();
        private List<TyreInfo> unbankedCornerInfo;
        private List<SpeedRadiusEntry> speedRadiusEntries;

        private CornerCalculations()
        {
        }

        public List<TyreInfo> UnbankedCornerInfo
        {
            set
            {
                // The property has no getter. Assigning it rebuilds the lateral acceleration
                // limits straight away, so the limits always follow the latest tyre table.
                unbankedCornerInfo = value;
                CalculateCornerLatAccLimits();
            }
               
        }

        public List<SpeedRadiusEntry> SpeedRadiusEntries
        {
            set { speedRadiusEntries = value; }
        }


        /// <summary>
        /// A null or empty table returns before the Clear, so the limits from the previous
        /// non-empty table stay in use.
        /// </summary>
        private void CalculateCornerLatAccLimits()
        {
            if (unbankedCornerInfo == null || !unbankedCornerInfo.Any())
            {
                return;
            }

            cornerLimits.Clear();

            unbankedCornerInfo.ForEach(i =>
            {
                cornerLimits.Add(new CornerLimit
                {
                    Radius = i.RadiusOfTurn,
                    LateralAcceleration = AccelerationConstants.ConvertToDefaultAccelerationUnit(Math.Pow(i.MaximumSpeed * 1000 / 3600, 2) / i.RadiusOfTurn, AccelerationUnit.MetresPerSecondSquared)
                });
            });
        }


        /// <summary>
        /// Find lateral acceleration and interpolate for the current Corner Radius
        /// If its value is -1, count the sample without comparing
        /// Otherwise compare and increment if true
        /// </summary>
        internal double CountSamplesAboveLimit(List<Sample> samples, string channelName, double logRate)
        {
            // The result is the number of qualifying samples times logRate, not a plain count.
            // Example: 10 samples at 0.1 gives 1.0.
            var count = 0d;
            if (cornerLimits == null || !cornerLimits.Any())
            {
                return count;
            }

            foreach (var sample in samples)
            {
                // Every sample must carry a channel with exactly this name, and the smoothed radius
                // of turn channel (case-sensitive ordinal match). Otherwise Find returns null and
                // reading Value throws. The limit is interpolated for the sample's radius.
                var lateralAcceleration = sample.CanChannels.Channels.Find(c => string.Equals(c.Name, channelName)).Value;
                var interpolatedAcceleration = InterpolateLateralAcceleration(sample.CanChannels.Channels.Find(c => string.Equals(c.Name, MiningCornerAnalysisViewModel.SmoothedRadiusOfTurnChannelName)).Value);

                // A limit of -1 means no bracketing pair of table entries was found. Such samples
                // are counted without comparing. Otherwise the magnitude is compared, so left and
                // right turns are treated alike.
                if (Maths.Compare(interpolatedAcceleration, -1d, 1e-11) == ValueIs.Equal || Math.Abs(lateralAcceleration) > interpolatedAcceleration)
                {
                    count += logRate;
                }
            }

            return count;
        }


        /// <summary>
        /// For each rule element, check samples where the lateral acceleration is above it
        /// </summary>
        internal void CalculateAccelerationViolations(List<Sample> samples, ref List<AccelerationItem> rules, string channelName, double logRate)
        {
            foreach (var rule in rules)
            {
                // Adds to the existing Value, so counts build up over repeated calls unless the
                // caller resets them. Uses >= here, whereas CountSamplesAboveLimit uses a strict
                // >.
                rule.Value += samples.Count(s => Math.Abs(s.CanChannels.Channels.Find(c => string.Equals(c.Name, channelName)).Value) >= rule.Acceleration);
            }
        }

        /// <summary>
        /// Returns -1 when the value lies below the smallest or above the largest tabulated radius.
        /// An exact table radius makes both bounds the same entry, and that entry's limit is
        /// returned.
        /// </summary>
        private double InterpolateLateralAcceleration(double radius)
        {
            // Find the values around the 'actual' value
            var lowerRadiusLimit = cornerLimits.Where(r => r.Radius <= radius).OrderByDescending(r => r.Radius).FirstOrDefault();
            if (lowerRadiusLimit == null)
            {
                return -1;
            }
            var upperRadiusLimit = cornerLimits.Where(r => r.Radius >= radius).OrderBy(r => r.Radius).FirstOrDefault();
            if (upperRadiusLimit != null)
            {
                // Interpolate from the lower value to the upper value for the 'actual' value
                return Interpolate(lowerRadiusLimit.Radius, upperRadiusLimit.Radius, radius, lowerRadiusLimit.LateralAcceleration, upperRadiusLimit.LateralAcceleration);
            }
            return -1;
        }

        /// <summary>
        /// UnbankedCornerInfo must have been assigned first; a null table makes Where throw.
        /// Outside the tabulated radii the result is -1. Example: 40 km/h at 50 m and 60 km/h at
        /// 100 m give 50 km/h at 75 m.
        /// </summary>
        internal double CalculateSpeedForRadius(double radius)
        {
            // Find the values around the 'actual' value
            var lowerRadiusLimit = unbankedCornerInfo.Where(c => c.RadiusOfTurn <= radius).OrderByDescending(c => c.RadiusOfTurn).FirstOrDefault();
            if (lowerRadiusLimit == null)
            {
                return -1;
            }
            var upperRadiusLimit = unbankedCornerInfo.Where(c => c.RadiusOfTurn >= radius).OrderBy(c => c.RadiusOfTurn).FirstOrDefault();
            if (upperRadiusLimit == null)
            {
                return -1;
            }
            // Interpolate from the lower value to the upper value for the 'actual' value
            return Interpolate(lowerRadiusLimit.RadiusOfTurn, upperRadiusLimit.RadiusOfTurn, radius, lowerRadiusLimit.MaximumSpeed, upperRadiusLimit.MaximumSpeed);
        }

        /// <summary>
        /// Calculated based on equation mentioned in the help, expects radius to be in meters and speed to be in kmh
        /// </summary>
        private double CalculateSuperelevationFromEquation(double speedKmh, double radiusM)
        {
            // Result is a percentage. 127 is about 3.6² × 9.81, which converts km/h² per metre
            // into multiples of g. Example: 50 km/h at 100 m gives 2500 / 12700 × 100 ≈ 19.7 %.
            return Math.Pow(speedKmh, 2) / (127 * radiusM) * 100;
        }

        /// <summary>
        /// Reverse from the above, so now speed and radius can be calculated with an assumed superelevation
        /// </summary>
        public double CalculateSpeedFromSuperelevationAndRadius(double elevationPercent, double radiusM)
        {
            // Inverse of the equation above. Example: 19.69 % at 100 m gives sqrt(0.1969 × 127 ×
            // 100) ≈ 50 km/h.
            return Math.Sqrt(elevationPercent / 100 * 127 * radiusM);
        }

        /// <summary>
        /// Based on the values mentioned in the requirements
        /// </summary>
        internal double CalculateSuperelevationForSpeedAndRadius(double speed, double radius)
        {
            // Check if the speed and radius fall within limits
            if (speedRadiusEntries.Find(s => s.Speed <= speed) == null || speedRadiusEntries.Find(s => s.Speed >= speed) == null
                || speedRadiusEntries.Find(r => r.Radius <= radius) == null || speedRadiusEntries.Find(r => r.Radius >= radius) == null)
            {
                return CalculateSuperelevationFromEquation(speed, radius);
            }

            // The fields specified in requirements
            // We have to find that speedA<speedT and other condition is speedB>speedT.
            double speedA = speedRadiusEntries.Where(s => s.Speed <= speed).Max(x => x.Speed);
            double speedB = speedRadiusEntries.Where(s => s.Speed >= speed).Min(x => x.Speed);
            double radiusA = speedRadiusEntries.Where(r => r.Radius <= radius).Max(x => x.Radius);
            double radiusB = speedRadiusEntries.Where(r => r.Radius >= radius).Min(x => x.Radius);


            // Double check if there are any zero values in those fields. If so, calculate from known equation
            if (Maths.Compare(speedB, 0d, 1e-11) == ValueIs.Equal || Maths.Compare(speedA, 0d, 1e-11) == ValueIs.Equal
                || Maths.Compare(radiusB, 0d, 1e-11) == ValueIs.Equal || Maths.Compare(radiusA, 0d, 1e-11) == ValueIs.Equal)
            {
                return CalculateSuperelevationFromEquation(speed, radius);
            }

            // -1 marks a missing grid point. A stored negative elevation is therefore also treated
            // as missing. Matching uses a 1e-11 tolerance.
            var elevationAA = speedRadiusEntries.Find(e => Maths.Compare(e.Speed, speedA, 1e-11) == ValueIs.Equal && Maths.Compare(e.Radius, radiusA, 1e-11) == ValueIs.Equal)?.Elevation ?? -1;
            var elevationBA = speedRadiusEntries.Find(e => Maths.Compare(e.Speed, speedB, 1e-11) == ValueIs.Equal && Maths.Compare(e.Radius, radiusA, 1e-11) == ValueIs.Equal)?.Elevation ?? -1;
            var elevationBB = speedRadiusEntries.Find(e => Maths.Compare(e.Speed, speedB, 1e-11) == ValueIs.Equal && Maths.Compare(e.Radius, radiusB, 1e-11) == ValueIs.Equal)?.Elevation ?? -1;
            var elevationAB = speedRadiusEntries.Find(e => Maths.Compare(e.Speed, speedA, 1e-11) == ValueIs.Equal && Maths.Compare(e.Radius, radiusB, 1e-11) == ValueIs.Equal)?.Elevation ?? -1;

            // If any of the surrounding entries is missing, calculate from known equation
            if (elevationAA < 0 || elevationAB < 0 || elevationBB < 0 || elevationBA < 0)
            {
                return CalculateSuperelevationFromEquation(speed, radius);
            }

            // Bilinear interpolation over the four surrounding speed/radius grid points.
            return InterpolateElevation(speedA, speedB, speed, radiusA, radiusB, radius, elevationAA, elevationAB, elevationBA, elevationBB);
        }
        /// <summary>
        /// This can take different combinations based on the calculated speed
        /// </summary>
        /// <param name="elevationAA">Speed A, Radius A</param>
        /// <param name="elevationAB">Speed A, Radius B</param>
        /// <param name="elevationBA">Speed B, Radius A</param>
        /// <param name="elevationBB">Speed B, Radius B</param>
        private double InterpolateElevation(double speedA, double speedB, double speedT, double radiusA, double radiusB, double radiusT,
            double elevationAA, double elevationAB, double elevationBA, double elevationBB)
        {
            // Interpolate between speed axis
            var speedElevationAtRadiusA = Interpolate(speedA, speedB, speedT, elevationAA, elevationBA);
            // Interpolating speed first and then radius gives the same bilinear result as the
            // reverse order.
            var speedElevationAtRadiusB = Interpolate(speedA, speedB, speedT, elevationAB, elevationBB);

            // Interpolate between radius axis with these new speed values

            return Interpolate(radiusA, radiusB, radiusT, speedElevationAtRadiusA, speedElevationAtRadiusB);
        }

        /// <summary>
        /// Generalized interpolation
        /// </summary>
        private double Interpolate(double knownA, double knownB, double knownT, double desiredA, double desiredB)
        {
            // Equal bounds occur when the target hits a table value exactly. Returning desiredA
            // avoids a 0/0 division.
            if (knownB == knownA)
            {
                return desiredA;
            }
            // Weighted by distance to each bound. Example: bounds 10 and 20, target 15, values 2
            // and 4 give 0.5 × 2 + 0.5 × 4 = 3.
            return (knownB - knownT) / (knownB - knownA) * desiredA + (knownT - knownA) / (knownB - knownA) * desiredB;
        }
    }
}
