using System;
using System.Globalization;
using System.Xml;

namespace Melmevo.DataSource
{
    // A signal copied for editing and kept in a settings file as attributes of its owner's element
    // (the GalviVan module's broadcast requests, 117).
    public partial class CanSignal : ICloneable
    {
        /// <summary>
        /// A new signal with the same values (the copy has no listeners of its own yet).
        /// </summary>
        public virtual object Clone()
        {
            return new CanSignal
            {
                Name = this.Name,
                Units = this.Units,
                Identifier = this.Identifier,
                IsExtended = this.IsExtended,
                StartBit = this.StartBit,
                Length = this.Length,
                DataLengthCode = this.DataLengthCode,
                ByteOrder = this.ByteOrder,
                DataFormat = this.DataFormat,
                Scale = this.Scale,
                Offset = this.Offset,
                Minimum = this.Minimum,
                Maximum = this.Maximum,
                MultiplexorType = this.MultiplexorType,
                Multiplexor = this.Multiplexor,
                IsEncrypted = this.IsEncrypted,
                AvailableScaledUnits = this.AvailableScaledUnits
            };
        }

        /// <summary>
        /// Reads the signal from the attributes of the current element and moves past the element.
        /// A name the element does not give is left null.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            this.Name = reader.GetAttribute("Name");
            this.Units = reader.GetAttribute("Units") ?? string.Empty;
            this.Identifier = ReadAttribute(reader, "Identifier", s => int.Parse(s, CultureInfo.InvariantCulture), this.Identifier);
            this.IsExtended = ReadAttribute(reader, "IsExtended", bool.Parse, this.IsExtended);
            this.StartBit = ReadAttribute(reader, "StartBit", s => byte.Parse(s, CultureInfo.InvariantCulture), this.StartBit);
            this.Length = ReadAttribute(reader, "Length", s => byte.Parse(s, CultureInfo.InvariantCulture), this.Length);
            this.DataLengthCode = ReadAttribute(reader, "DataLengthCode", s => byte.Parse(s, CultureInfo.InvariantCulture), this.DataLengthCode);
            this.ByteOrder = ReadAttribute(reader, "ByteOrder", s => (ByteOrder)Enum.Parse(typeof(ByteOrder), s), this.ByteOrder);
            this.DataFormat = ReadAttribute(reader, "DataFormat", s => (DataFormat)Enum.Parse(typeof(DataFormat), s), this.DataFormat);
            this.Scale = ReadAttribute(reader, "Scale", s => double.Parse(s, CultureInfo.InvariantCulture), this.Scale);
            this.Offset = ReadAttribute(reader, "Offset", s => double.Parse(s, CultureInfo.InvariantCulture), this.Offset);
            this.Minimum = ReadAttribute(reader, "Minimum", s => double.Parse(s, CultureInfo.InvariantCulture), this.Minimum);
            this.Maximum = ReadAttribute(reader, "Maximum", s => double.Parse(s, CultureInfo.InvariantCulture), this.Maximum);
            reader.Skip();
        }

        /// <summary>
        /// Writes the signal as attributes of the element the writer is in.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (this.Name != null)
            {
                writer.WriteAttributeString("Name", this.Name);
            }

            writer.WriteAttributeString("Units", this.Units ?? string.Empty);
            writer.WriteAttributeString("Identifier", this.Identifier.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("IsExtended", this.IsExtended.ToString());
            writer.WriteAttributeString("StartBit", this.StartBit.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Length", this.Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("DataLengthCode", this.DataLengthCode.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ByteOrder", this.ByteOrder.ToString());
            writer.WriteAttributeString("DataFormat", this.DataFormat.ToString());
            writer.WriteAttributeString("Scale", this.Scale.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Offset", this.Offset.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Minimum", this.Minimum.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Maximum", this.Maximum.ToString("R", CultureInfo.InvariantCulture));
        }

        private static T ReadAttribute<T>(XmlReader reader, string name, Func<string, T> parse, T fallback)
        {
            string value = reader.GetAttribute(name);
            return string.IsNullOrEmpty(value) ? fallback : parse(value);
        }
    }
}
