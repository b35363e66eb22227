namespace Melmevo.FileRoutines.MelmevoDataFile.File
{
    /// <summary>
    /// A non-standard channel a data file offers (CAN, module or calculated): its name and units.
    /// </summary>
    public class CanChannel
    {
        public CanChannel(string name, string units)
        {
            Name = name;
            Units = units;
        }

        /// <summary>A channel whose units are not known (a requirement named by the channel alone).</summary>
        public CanChannel(string name)
            : this(name, string.Empty)
        {
        }

        public string Name { get; set; }

        public string Units { get; set; }

        public override string ToString() => Name;
    }
}
