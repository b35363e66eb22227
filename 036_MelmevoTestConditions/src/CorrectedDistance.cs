/*
 * Rescales a measured braking distance from the speed actually met to a target start speed, using
 * the ratio of squared speed drops. The target is the met speed rounded to ten user units, a
 * user-entered speed, or otherwise the met speed itself. Settings are copied at construction and
 * refreshed from the sender on each PropertyChanged.
 */
using System;
using Melmevo.DataSource;

namespace Melmevo.TestConditions
{
    public class CorrectedDistance
    {
        /// <summary>
        /// Metres of response distance per km/h of start speed in SAE mode; 100 km/h gives 2.5 m.
        /// </summary>
        private const double BrakeResponseTimeFactor_mPerKmh = 0.025;
        public CorrectedDistance(ICorrectedDistanceSettings correctedDistanceSettings, bool saeStandard)
        {
            CorrectDistanceTo = correctedDistanceSettings.CorrectDistanceTo;
            UserCorrectedStartSpeed = correctedDistanceSettings.UserCorrectedStartSpeedUserUnits;
            SAEStandard = saeStandard;
            correctedDistanceSettings.PropertyChanged += (s, e) =>
            {
                CorrectDistanceTo = ((ICorrectedDistanceSettings) s).CorrectDistanceTo;
                UserCorrectedStartSpeed = ((ICorrectedDistanceSettings)s).UserCorrectedStartSpeedUserUnits;
            };
        }
        private CorrectedDistanceType CorrectDistanceTo { get; set; }
        private bool SAEStandard { get; set; }
        private double UserCorrectedStartSpeed { get; set; }

        /// <summary>
        /// Calculates the corrected distance based on the current start speed for fixed speed and min to max functions
        /// </summary>
        /// <param name="startSpeed">The current speed that was met</param>
        /// <param name="distance">The distance that the test has taken according to the trigger conditions</param>
        /// <returns>The corrected distance</returns>
        public double GetCorrectedDistance(double startSpeed, double distance, double endSpeed = 0)
        {
            double calculatedStartSpeed = startSpeed;
            switch (CorrectDistanceTo)
            {
                case CorrectedDistanceType.NearestTenUserUnits:
                    double speedConversionScale = GpsUnitsConverter.SpeedKmhToUserUnitsScale(FormatOptions.Instance.Speed.Units);
                    calculatedStartSpeed = (int)(startSpeed * speedConversionScale / 10) * 10;
                    calculatedStartSpeed = startSpeed * speedConversionScale % 10 >= 5 ? calculatedStartSpeed + 10 : calculatedStartSpeed;
                    calculatedStartSpeed = calculatedStartSpeed / speedConversionScale;
                    break;
                case CorrectedDistanceType.UserCorrectedStartSpeedUserUnits:
                    calculatedStartSpeed = GpsUnitsConverter.SpeedUserUnitsToKmh(UserCorrectedStartSpeed, FormatOptions.Instance.Speed.Units);
                    break;
            }
            // A zero or negative speed leaves the distance unscaled.
            if (calculatedStartSpeed > 0 && startSpeed > 0)
            {
                if (!SAEStandard)
                {
                    // Example: 40 m measured from 98 to 0 km/h, target 100, gives 40 × 10000 /
                    // 9604 ≈ 41.65 m.
                    distance = (distance * (Math.Pow(calculatedStartSpeed, 2) - Math.Pow(endSpeed, 2))) / (Math.Pow(startSpeed, 2) - Math.Pow(endSpeed, 2));
                }
                else
                {
                    // The speed-proportional response distance is removed at the met speed before
                    // scaling, then added back at the target speed.
                    distance = ((distance - (BrakeResponseTimeFactor_mPerKmh * startSpeed)) * (Math.Pow(calculatedStartSpeed, 2) - Math.Pow(endSpeed, 2)) / (Math.Pow(startSpeed, 2) - Math.Pow(endSpeed, 2)) + (BrakeResponseTimeFactor_mPerKmh * calculatedStartSpeed));
                }
            }
            return distance;
        }
    }
}
