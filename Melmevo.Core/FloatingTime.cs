namespace Melmevo.Core
{
    /// <summary>
    /// Lengths of time as floating-point seconds, the unit of the elapsed times on a timeline.
    /// </summary>
    public static class FloatingTime
    {
        public static double Minutes(double minutes) => minutes * 60.0;

        public static double Hours(double hours) => hours * 3600.0;
    }
}
