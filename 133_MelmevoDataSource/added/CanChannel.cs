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

        /// <summary>Type code of the unit or module sending the channel.</summary>
        public byte UnitType { get; set; }

        /// <summary>Position of the channel within its unit, from 0.</summary>
        public int ChannelNumber { get; set; }

        /// <summary>
        /// Unit text for an export header: empty for none, and the degree sign written as "deg"
        /// (e.g. "°/s" becomes "deg/s") so the header stays plain text.
        /// </summary>
        public static string ConvertCanChannelUnit(string units)
        {
            return string.IsNullOrEmpty(units) ? string.Empty : units.Replace("°", "deg");
        }

        public override string ToString() => this.Name;
    }
}
