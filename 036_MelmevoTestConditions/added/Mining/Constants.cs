namespace Melmevo.TestConditions.Mining
{
    /// <summary>Fixed values of the haul cycle calculations.</summary>
    internal static class Constants
    {
        /// <summary>Seconds in one day, to add per day count to a time since midnight.</summary>
        public const double SecondsPerDay = TestSetup.SecondsInADay;
    }
}
