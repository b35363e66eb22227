using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    public static partial class CanDataBase
    {
        /// <summary>
        /// The vehicle databases (makes, in upper case) a CAN display knows. The list is not in
        /// the tree, so it is empty: every make is reported as not recognised (README).
        /// </summary>
        public static readonly List<string> CanDisplayKnownDatabases = new List<string>();

        /// <summary>
        /// Writes the signals as a DBC file in the background; saveComplete gets the file's name,
        /// or an empty string when no file was written.
        /// </summary>
        public static void SaveToDbcAsync(Collection<CanFullSignal> signals, Action<string> saveComplete, string fileName)
        {
            new SaveCanDataBase().SaveDbcAsync(signals, fileName, saveComplete);
        }

        /// <summary>
        /// Writes the signals as a VCI file in the layout the VCI reader takes: the name, then one
        /// line each for the identifier (top bit set when extended), units, start bit (an Intel
        /// signal's start bit turned as the reader turns it back), length, offset, scale, maximum,
        /// minimum, data format and byte order. A VCI file holds no data length, so saveDlc
        /// changes nothing here.
        /// </summary>
        public static void SaveVci(Collection<CanFullSignal> signals, string fileName, bool saveDlc)
        {
            var vci = new StringBuilder();
            foreach (var signal in signals)
            {
                int startBit = signal.StartBit;
                if (signal.ByteOrder == ByteOrder.Intel)
                {
                    startBit = 56 - startBit / 8 * 16 + startBit;
                }

                vci.AppendLine(signal.Name)
                    .AppendLine(((uint)signal.Identifier | (signal.IsExtended ? 0x80000000 : 0)).ToString(CultureInfo.CurrentCulture))
                    .AppendLine(signal.Units)
                    .AppendLine(startBit.ToString(CultureInfo.CurrentCulture))
                    .AppendLine(signal.Length.ToString(CultureInfo.CurrentCulture))
                    .AppendLine(signal.Offset.ToString(CultureInfo.CurrentCulture))
                    .AppendLine(signal.Scale.ToString(CultureInfo.CurrentCulture))
                    .AppendLine(signal.Maximum.ToString(CultureInfo.CurrentCulture))
                    .AppendLine(signal.Minimum.ToString(CultureInfo.CurrentCulture))
                    .AppendLine(VciDataFormat(signal.DataFormat))
                    .AppendLine(signal.ByteOrder == ByteOrder.Intel ? "Intel" : "Motorola");
            }
            File.WriteAllText(fileName, vci.ToString());
        }

        /// <summary>
        /// Writes the signals for a CAN display, grouped by database (make): a "[make]" line, then
        /// one line per signal of that make: name, identifier, extended (0/1), start bit, length,
        /// byte order, data format, scale, offset and units, separated by commas. The layout is
        /// not in the tree and is chosen (README).
        /// </summary>
        public static void SaveCanDisplay(string fileName, List<string> databaseNames, List<CanFullSignal> signals)
        {
            var text = new StringBuilder();
            foreach (var database in databaseNames)
            {
                text.AppendLine("[" + database + "]");
                foreach (var signal in signals.Where(s => string.Equals(s.Make?.ToUpper(), database)))
                {
                    text.AppendLine(string.Join(",", signal.Name, signal.Identifier.ToString(CultureInfo.InvariantCulture), signal.IsExtended ? "1" : "0",
                        signal.StartBit.ToString(CultureInfo.InvariantCulture), signal.Length.ToString(CultureInfo.InvariantCulture), signal.ByteOrder,
                        signal.DataFormat, signal.Scale.ToString(CultureInfo.InvariantCulture), signal.Offset.ToString(CultureInfo.InvariantCulture), signal.Units));
                }
            }
            File.WriteAllText(fileName, text.ToString());
        }

        private static string VciDataFormat(DataFormat format)
        {
            switch (format)
            {
                case DataFormat.Signed:
                    return "Signed";
                case DataFormat.IEEE_Float:
                    return "Single";
                case DataFormat.IEEE_Double:
                    return "Double";
                default:
                    return "Unsigned";
            }
        }
    }
}
