using System;

namespace Melmevo.Core
{
    public static partial class Maths
    {
        /// <summary>Minutes of arc in one radian: radians x RadianToMinute gives minutes.</summary>
        public const double RadianToMinute = 180.0 * 60.0 / Math.PI;

        /// <summary>Radians in one minute of arc: minutes x MinuteToRadian gives radians.</summary>
        public const double MinuteToRadian = Math.PI / (180.0 * 60.0);
    }
}
