using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile.File
{
    /// <summary>
    /// One non-standard column of a data file (CAN, module or calculated channel): its name, units
    /// and, once loaded, its values.
    /// </summary>
    public class CanChannel
    {
        public CanChannel(string name, string units)
        {
            Name = name;
            Units = units;
            Data = new List<CanData>();
        }

        public string Name { get; set; }

        public string Units { get; set; }

        public List<CanData> Data { get; set; }

        /// <summary>
        /// Unit text for an export header: trimmed, and "-" for a channel without units, so the
        /// unit row keeps one token per column.
        /// </summary>
        public static string ConvertCanChannelUnit(string units)
        {
            return string.IsNullOrWhiteSpace(units) ? "-" : units.Trim();
        }

        public override string ToString() => Name;
    }
}
