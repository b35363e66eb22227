using System;
using System.Xml;

namespace Melmevo.DataSource
{
    /// <summary>
    /// One named value of a sample with its units; standard VBOX channels also carry which one they are.
    /// Two channels are the same channel when name and standard channels match, whatever their units and values.
    /// </summary>
    public class MelmevoChannel : IEquatable<MelmevoChannel>
    {
        /// <summary>
        /// A channel known by its name only (no value, no standard channel).
        /// </summary>
        public MelmevoChannel(string name)
            : this(name, 0)
        {
        }

        public MelmevoChannel(string name, double value)
            : this(name, value, VBoxChannel.None, string.Empty)
        {
        }

        public MelmevoChannel(string name, double value, string units)
            : this(name, value, VBoxChannel.None, units)
        {
        }

        public MelmevoChannel(string name, double value, VBoxChannel standardChannel)
            : this(name, value, standardChannel, string.Empty)
        {
        }

        public MelmevoChannel(string name, double value, VBoxChannel standardChannel, string units)
        {
            this.Name = name;
            this.Value = value;
            this.StandardChannel = standardChannel;
            this.Units = units ?? string.Empty;
        }

        public MelmevoChannel(string name, double value, VBoxChannel2 standardChannel)
            : this(name, value, VBoxChannel.None, string.Empty)
        {
            this.StandardChannel2 = standardChannel;
        }

        // groupId is optional so that a literal 0 as the channel still picks the VBoxChannel constructor.
        public MelmevoChannel(string name, double value, VBoxChannel2 standardChannel, string units, int groupId = 0)
            : this(name, value, VBoxChannel.None, units)
        {
            this.StandardChannel2 = standardChannel;
            this.GroupId = groupId;
        }

        public string Name { get; set; }

        public double Value { get; set; }

        public string Units { get; set; }

        public VBoxChannel StandardChannel { get; set; }

        public VBoxChannel2 StandardChannel2 { get; set; }

        /// <summary>
        /// Gets or sets the group (e.g. the module or file block) the channel comes from.
        /// </summary>
        public int GroupId { get; set; }

        public bool IsStandardChannel => this.StandardChannel != VBoxChannel.None || this.StandardChannel2 != VBoxChannel2.None;

        public static implicit operator double(MelmevoChannel channel) => channel.Value;

        public virtual bool Equals(MelmevoChannel other) =>
            !(other is null) && string.Equals(this.Name, other.Name)
            && this.StandardChannel == other.StandardChannel && this.StandardChannel2 == other.StandardChannel2;

        public override bool Equals(object obj) => obj is MelmevoChannel other && this.Equals(other);

        public override int GetHashCode() => (this.Name ?? string.Empty).GetHashCode() ^ this.StandardChannel.GetHashCode() ^ this.StandardChannel2.GetHashCode();

        public static bool operator ==(MelmevoChannel left, MelmevoChannel right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(MelmevoChannel left, MelmevoChannel right) => !(left == right);

        /// <summary>
        /// Reads which channel this is (name, units, standard channels) from the attributes of the
        /// current element; the reader stays on the element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.Name = reader.GetAttribute("Name") ?? string.Empty;
            this.Units = reader.GetAttribute("Units") ?? string.Empty;
            this.StandardChannel = Enum.TryParse(reader.GetAttribute("StandardChannel"), out VBoxChannel standardChannel) ? standardChannel : VBoxChannel.None;
            this.StandardChannel2 = Enum.TryParse(reader.GetAttribute("StandardChannel2"), out VBoxChannel2 standardChannel2) ? standardChannel2 : VBoxChannel2.None;
        }

        /// <summary>Writes which channel this is as attributes of the current element; the value is not written.</summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name ?? string.Empty);
            writer.WriteAttributeString("Units", this.Units ?? string.Empty);
            writer.WriteAttributeString("StandardChannel", this.StandardChannel.ToString());
            writer.WriteAttributeString("StandardChannel2", this.StandardChannel2.ToString());
        }

        /// <summary>
        /// A copy of the channel with its value.
        /// </summary>
        public virtual MelmevoChannel Clone() =>
            new MelmevoChannel(this.Name, this.Value, this.StandardChannel, this.Units) { StandardChannel2 = this.StandardChannel2, GroupId = this.GroupId };

        public override string ToString() => string.IsNullOrEmpty(this.Units) ? $"{this.Name}: {this.Value}" : $"{this.Name}: {this.Value} {this.Units}";
    }
}
