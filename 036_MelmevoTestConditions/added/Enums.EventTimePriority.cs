namespace Melmevo.TestConditions
{
    /// <summary>Named values the conditions take.</summary>
    public static class Enums
    {
        /// <summary>
        /// A condition's event time priority: when several conditions of a composite are met at
        /// once, the event time of the one with the highest priority is taken (a predefined line
        /// before a gate split before any other condition, which has 0).
        /// </summary>
        public static class EventTimePriority
        {
            public const int Low = 0;
            public const int Medium = 1;
            public const int High = 2;
        }
    }
}
