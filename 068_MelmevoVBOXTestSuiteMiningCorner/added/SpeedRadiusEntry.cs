namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// One entry of the site's superelevation table: the superelevation (elevation) a corner of the
    /// given radius needs at the given speed. CornerCalculations interpolates between the entries.
    /// </summary>
    public class SpeedRadiusEntry
    {
        public double Speed { get; set; }

        public double Radius { get; set; }

        public double Elevation { get; set; }
    }
}
