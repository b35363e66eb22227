namespace Melmevo.DataSource
{
    /// <summary>
    /// A lap timing gate as the VB3i speed sensor module (105) keeps it: the splits file it came
    /// from. (The module clears a gate by writing it at 10800 / 5400 minutes.)
    /// </summary>
    public partial class SplitPoint
    {
        public SplitPoint(SplitType type, string name, double longitudeNow, double latitudeNow, double longitudeOld, double latitudeOld, string fileName)
            : this(type, name, longitudeNow, latitudeNow, longitudeOld, latitudeOld)
        {
            this.FileName = fileName;
        }

        /// <summary>The splits file the gate was loaded from, if any.</summary>
        public string FileName { get; set; }
    }

    /// <summary>A split or gate definition as the lap timing settings list them (its text is its <see cref="object.ToString"/>).</summary>
    public interface ISplitDefinition
    {
    }
}
