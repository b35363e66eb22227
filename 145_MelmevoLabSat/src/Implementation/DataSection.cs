using System;
using System.Globalization;
using System.Xml;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// Represents an instance of data section element.
    /// </summary>
    internal sealed class DataSection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSection" /> class.
        /// </summary>
        /// <param name="dataSection">The data section.</param>
        internal DataSection(XmlNode dataSection)
        {
            // A null node or a node without attributes leaves Start and Length at zero and Data
            // null.
            if (dataSection == null || dataSection.Attributes == null)
            {
                return;
            }

            if (dataSection.Attributes["start"] != null)
            {
                // The attribute is hex digits with no prefix, so "1F" gives 31. A "0x" prefix or
                // an empty value makes int.Parse throw FormatException.
                this.Start = int.Parse(dataSection.Attributes["start"].InnerText, NumberStyles.HexNumber);
            }

            if (dataSection.Attributes["length"] != null)
            {
                this.Length = int.Parse(dataSection.Attributes["length"].InnerText, NumberStyles.HexNumber);
            }

            // Data stays null for empty or whitespace text. Malformed Base64 throws
            // FormatException from the constructor.
            if (!string.IsNullOrWhiteSpace(dataSection.InnerText))
            {
                this.Data = Convert.FromBase64String(dataSection.InnerText);
            }
        }

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>
        /// The start.
        /// </value>
        internal int Start { get; set; }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        internal int Length { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        internal byte[] Data { get; set; }
    }
}
