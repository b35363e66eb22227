namespace Melmevo.DataSource
{
    /// <summary>
    /// A channel that comes from a CAN bus: its name and units.
    /// </summary>
    public class CanChannel
    {
        public CanChannel()
        {
        }

        public CanChannel(string name, string units)
        {
            this.Name = name;
            this.Units = units;
        }

        public string Name { get; set; }

        public string Units { get; set; }

        /// <summary>The latest value received.</summary>
        public double Value { get; set; }

        /// <summary>True when the unit sends this channel in its serial messages.</summary>
        public bool IsBeingSentOverSerial { get; set; }

        public override string ToString() => this.Name;
    }
}
