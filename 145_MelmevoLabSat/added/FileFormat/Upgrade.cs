using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Melmevo.LabSat.Implementation;

namespace Melmevo.LabSat.FileFormat
{
    /// <summary>
    /// An EEPROM upgrade file: XML whose root element names the unit type and serial number it is
    /// for (attributes "unit" and "serial") and holds the sections to write ("dataSection"
    /// elements, read by <see cref="DataSection"/>).
    /// </summary>
    internal class Upgrade
    {
        internal Upgrade(string fileName)
        {
            var document = new XmlDocument();
            document.Load(fileName);
            var root = document.DocumentElement;
            ForUnit = root.GetAttribute("unit");
            ForSerial = root.GetAttribute("serial");
            Sections = root.SelectNodes("//dataSection").Cast<XmlNode>().Select(node => new DataSection(node)).ToList();
        }

        internal string ForUnit { get; private set; }

        internal string ForSerial { get; private set; }

        internal IList<DataSection> Sections { get; private set; }
    }
}
