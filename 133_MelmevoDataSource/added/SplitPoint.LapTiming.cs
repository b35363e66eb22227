namespace Melmevo.DataSource
{
    /// <summary>
    /// A lap timing gate as the VB3i speed sensor module (105) keeps it: the splits file it came
    /// from, and whether it holds a position. A cleared gate is written at 10800 / 5400 minutes
    /// (180 degrees, 90 degrees), and a new one is at 0 / 0: neither is a gate.
    /// </summary>
    public partial class SplitPoint
    {
        public const double ClearedLongitudeMinutes = 10800.0;
        public const double ClearedLatitudeMinutes = 5400.0;

        public SplitPoint(SplitType type, string name, double longitudeNow, double latitudeNow, double longitudeOld, double latitudeOld, string fileName)
            : this(type, name, longitudeNow, latitudeNow, longitudeOld, latitudeOld)
        {
            this.FileName = fileName;
        }

        /// <summary>The splits file the gate was loaded from, if any.</summary>
        public string FileName { get; set; }

        public bool IsValid =>
            !((double)this.LongitudeMinutes == 0.0 && (double)this.LatitudeMinutes == 0.0)
            && !((double)this.LongitudeMinutes == ClearedLongitudeMinutes && (double)this.LatitudeMinutes == ClearedLatitudeMinutes);
    }

    /// <summary>A split or gate definition as the lap timing settings list them (its text is its <see cref="object.ToString"/>).</summary>
    public interface ISplitDefinition
    {
    }
}
