using System;

namespace Melmevo.Maths
{
    public static partial class Geometry
    {
        /// <summary>
        /// The mean of two angles in degrees taken as directions (350 and 10 give 0, not 180), from 0 up to 360.
        /// </summary>
        public static double GetAverageOfAngle(double firstDegrees, double secondDegrees)
        {
            double first = firstDegrees * Math.PI / 180, second = secondDegrees * Math.PI / 180;
            double mean = Math.Atan2(Math.Sin(first) + Math.Sin(second), Math.Cos(first) + Math.Cos(second)) * 180 / Math.PI;
            return mean < 0 ? mean + 360 : mean;
        }
    }
}
