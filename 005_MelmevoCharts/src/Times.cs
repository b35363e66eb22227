namespace Melmevo.Charts
{
    /// <summary>
    /// Class based around different preset time ranges, used for faster SIntervals
    /// Sintervals being values such as 1ms, 10ms, 100ms, 1s, 10s ect
    /// </summary>
    static class Times
    {
        /// <summary>
        /// The nothing,
        /// </summary>
        public const double Empty = 0;

        /// <summary>
        /// 0.5 seconds
        /// </summary>
        public const double HalfSecond = 0.5;
        /// <summary>
        /// 1 second
        /// </summary>
        public const double Second = 1;

        /// <summary>
        /// 2 seconds
        /// </summary>
        public const double TwoSeconds = 2;

        /// <summary>
        /// 5 seconds
        /// </summary>
        public const double FiveSeconds = 5;

        /// <summary>
        /// 10 seconds
        /// </summary>
        public const double TenSeconds = 10;

        /// <summary>
        /// 15 seconds
        /// </summary>
        public const double FifteenSeconds = 15;

        /// <summary>
        /// 20 seconds
        /// </summary>
        public const double TwentySeconds = 20;

        /// <summary>
        /// 30 seconds
        /// </summary>
        public const double ThirtySeconds = 30;

        /// <summary>
        /// 60 seconds - 1 minute
        /// </summary>
        public const double Minute = Second * 60;

        /// <summary>
        /// 120 seconds - 2 minutes
        /// </summary>
        public const double TwoMinutes = Minute * 2;

        /// <summary>
        /// 180 seconds - 3 minutes
        /// </summary>
        public const double ThreeMinutes = Minute * 3;

        /// <summary>
        /// 300 seconds - 5 minutes
        /// </summary>
        public const double FiveMinutes = Minute * 5;

        /// <summary>
        /// 600 seconds - 10 minutes
        /// </summary>
        public const double TenMinutes = Minute * 10;

        /// <summary>
        /// 900 seconds - 15 minutes
        /// </summary>
        public const double FifteenMinutes = Minute * 15;

        /// <summary>
        /// 1200 seconds - 20 minutes
        /// </summary>
        public const double TwentyMinutes = Minute * 20;

        /// <summary>
        /// 1800 seconds - 30 minutes
        /// </summary>
        public const double ThirtyMinutes = Minute * 30;

        /// <summary>
        /// 3600 seconds - 1 hour
        /// </summary>
        public const double Hour = 60 * Minute;

        /// <summary>
        /// 7200 seconds - 2 hours
        /// </summary>
        public const double TwoHours = Hour * 2;

        /// <summary>
        /// 10800 seconds - 3 hours
        /// </summary>
        public const double ThreeHours = Hour * 3;

        /// <summary>
        /// 21600 seconds - 6 hours
        /// </summary>
        public const double SixHours = Hour * 6;

        /// <summary>
        /// 43200 seconds - 12 hours
        /// </summary>
        public const double TwelveHours = Hour * 12;

        /// <summary>
        /// 86400 seconds - 1 day
        /// </summary>
        public const double Day = 24 * Hour;

        /// <summary>
        /// 172800 seconds - 2 days
        /// </summary>
        public const double TwoDays = Day * 2;

        /// <summary>
        /// 259200 seconds - 3 days
        /// </summary>
        public const double ThreeDays = Day * 3;

        /// <summary>
        /// 432000 seconds - 5 days
        /// </summary>
        public const double FiveDays = Day * 5;

        /// <summary>
        /// 864000 seconds - 10 days
        /// </summary>
        public const double TenDays = Day * 10;

        /// <summary>
        /// 1296000 seconds - 15 days
        /// </summary>
        public const double FifteenDays = Day * 15;

        /// <summary>
        /// 1728000 seconds - 20 days
        /// </summary>
        public const double TwentyDays = Day * 20;

        /// <summary>
        /// 4320000 seconds - 50 days
        /// </summary>
        public const double FiftyDays = Day * 50;

        /// <summary>
        /// 8640000  - 100 days
        /// </summary>
        public const double HundredDays = Day * 100;

    }


}
