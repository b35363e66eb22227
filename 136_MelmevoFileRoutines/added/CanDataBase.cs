using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Loads CAN databases (DBC, VCI, REF and CANTran files) on a background worker and reports the
    /// signals through LoadComplete, as SplitFile does for split files.
    /// </summary>
    public static class CanDataBase
    {
        /// <summary>The kinds of CAN database file, combined to build a file filter.</summary>
        [Flags]
        public enum FileType
        {
            None = 0,
            Dbc = 1,
            Vci = 2,
            Ref = 4,
            Melmevo = 8,
            CanDbc = 16,
        }

        /// <summary>Internal, so progress is only visible inside this library.</summary>
        internal static event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public static event EventHandler<LoadCompleteEventArgs> LoadComplete;

        /// <summary>Loads a CAN database file; the file's extension picks the format.</summary>
        public static void Load(string fileName)
        {
            var loadCanDataBase = new LoadCanDataBase(fileName);
            loadCanDataBase.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(LoadCanDataBase.PercentComplete))
                {
                    ProgressChanged?.Invoke(null, new ProgressChangedEventArgs(loadCanDataBase.PercentComplete,
                        new Events.FileRoutinesUserState(loadCanDataBase.TheFile, loadCanDataBase.Status)));
                }
                else if (e.PropertyName == nameof(LoadCanDataBase.Result))
                {
                    ProgressChanged?.Invoke(null, new ProgressChangedEventArgs(100,
                        new Events.FileRoutinesUserState(loadCanDataBase.TheFile, string.Empty)));
                    LoadComplete?.Invoke(null, new LoadCompleteEventArgs(loadCanDataBase.TheFile, loadCanDataBase.Result));
                }
            };
        }

        /// <summary>Reports an aborted load as no file and no signals.</summary>
        public static void UserAbortedLoad() => LoadComplete?.Invoke(null, new LoadCompleteEventArgs(null, null));

        /// <summary>
        /// Writes the signals as a DBC file, one message (BO_) per identifier named after the
        /// signals' group, in the layout the DBC loader reads back. Motorola start bits are turned
        /// back from the least significant bit the loader stores to the most significant bit DBC
        /// files give.
        /// </summary>
        internal static void SaveDbc(Collection<CanFullSignal> signals, string fileName)
        {
            var dbc = new StringBuilder();
            dbc.AppendLine("VERSION \"\"").AppendLine().AppendLine("NS_ :").AppendLine().AppendLine("BS_:").AppendLine().AppendLine("BU_:").AppendLine();
            var valueTypes = new StringBuilder();
            foreach (var message in signals.GroupBy(s => (s.Identifier, s.IsExtended)))
            {
                var first = message.First();
                var frameId = (uint)message.Key.Identifier | (message.Key.IsExtended ? 0x80000000 : 0);
                var name = string.IsNullOrWhiteSpace(first.Group) ? $"MSG_{frameId:X}" : first.Group.Replace(' ', '_');
                dbc.AppendLine($"BO_ {frameId} {name}: {first.DataLengthCode} Vector__XXX");
                foreach (var signal in message)
                {
                    var startBit = signal.StartBit;
                    if (signal.ByteOrder == ByteOrder.Motorola)
                    {
                        for (var i = 1; i < signal.Length; i++)
                        {
                            if (++startBit % 8 == 0) startBit -= 16;
                        }
                    }
                    var multiplexor = signal.MultiplexorType == MultiplexorType.Multiplexer ? " M"
                        : signal.MultiplexorType == MultiplexorType.Multiplexed ? " m" + signal.Multiplexor : string.Empty;
                    dbc.AppendLine(string.Format(CultureInfo.CurrentCulture, " SG_ {0}{1} : {2}|{3}@{4}{5} ({6},{7}) [{8}|{9}] \"{10}\" Vector__XXX",
                        signal.Name, multiplexor, startBit, signal.Length, signal.ByteOrder == ByteOrder.Motorola ? 0 : 1,
                        signal.DataFormat == DataFormat.Signed ? "-" : "+", signal.Scale, signal.Offset, signal.Minimum, signal.Maximum, signal.Units));
                    if (signal.DataFormat == DataFormat.IEEE_Float || signal.DataFormat == DataFormat.IEEE_Double)
                    {
                        valueTypes.AppendLine($"SIG_VALTYPE_ {frameId} {signal.Name} : {(signal.DataFormat == DataFormat.IEEE_Float ? 1 : 2)};");
                    }
                }
                dbc.AppendLine();
            }
            dbc.Append(valueTypes);
            System.IO.File.WriteAllText(fileName, dbc.ToString());
        }

        /// <summary>
        /// The vehicle databases (makes, in upper case) a CAN display holds; only signals of these
        /// makes are exported to it. The display's own list is not in the tree: the program adds
        /// the makes of the display it exports for.
        /// </summary>
        public static List<string> CanDisplayKnownDatabases { get; } = new List<string>();

        /// <summary>Writes the signals as a DBC file on a worker thread, then hands the file name to <paramref name="saveComplete"/>.</summary>
        public static void SaveToDbcAsync(Collection<CanFullSignal> signals, Action<string> saveComplete, string fileName)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                SaveDbc(signals, fileName);
                saveComplete?.Invoke(fileName);
            });
        }

        /// <summary>
        /// Writes the signals as a VCI file in the layout the VCI loader reads: the name, then the
        /// identifier (bit 31 set when extended), units, start bit, length, offset, scale, maximum,
        /// minimum, data format and byte order, one a line; Motorola start bits as the file gives
        /// them. With <paramref name="saveDlc"/> each signal's data length code follows on a line of
        /// its own (the form the REF converter reads when asked for the DLC).
        /// </summary>
        public static void SaveVci(Collection<CanFullSignal> signals, string fileName, bool saveDlc)
        {
            var vci = new StringBuilder();
            foreach (var signal in signals)
            {
                vci.AppendLine(signal.Name);
                vci.AppendLine(((uint)signal.Identifier | (signal.IsExtended ? 0x80000000 : 0)).ToString(CultureInfo.CurrentCulture));
                vci.AppendLine(signal.Units);
                vci.AppendLine(FileStartBit(signal).ToString(CultureInfo.CurrentCulture));
                vci.AppendLine(signal.Length.ToString(CultureInfo.CurrentCulture));
                vci.AppendLine(signal.Offset.ToString(CultureInfo.CurrentCulture));
                vci.AppendLine(signal.Scale.ToString(CultureInfo.CurrentCulture));
                vci.AppendLine(signal.Maximum.ToString(CultureInfo.CurrentCulture));
                vci.AppendLine(signal.Minimum.ToString(CultureInfo.CurrentCulture));
                vci.AppendLine(signal.DataFormat.ToString());
                vci.AppendLine(signal.ByteOrder.ToString());
                if (saveDlc)
                {
                    vci.AppendLine(signal.DataLengthCode.ToString(CultureInfo.CurrentCulture));
                }
            }

            System.IO.File.WriteAllText(fileName, vci.ToString());
        }

        /// <summary>
        /// Writes the CAN display file: a [databases] section naming each vehicle database, then a
        /// section per database holding its signals, one a line, in the fields and order of a REF
        /// file's signal records (name, identifier, units, start bit, length, offset, scale,
        /// maximum, minimum, data format, byte order, data length code).
        /// </summary>
        public static void SaveCanDisplay(string fileName, List<string> databaseNames, List<CanFullSignal> signals)
        {
            var file = new StringBuilder();
            file.AppendLine("[databases]");
            foreach (var name in databaseNames)
            {
                file.AppendLine(name);
            }

            foreach (var name in databaseNames)
            {
                file.AppendLine().AppendLine("[" + name + "]");
                foreach (var signal in signals.Where(s => string.Equals(s.Make, name, StringComparison.OrdinalIgnoreCase)))
                {
                    file.AppendLine(string.Join(",", signal.Name, signal.Identifier, signal.Units, FileStartBit(signal), signal.Length, signal.Offset, signal.Scale,
                        signal.Maximum, signal.Minimum, signal.DataFormat, signal.ByteOrder, signal.DataLengthCode));
                }
            }

            System.IO.File.WriteAllText(fileName, file.ToString());
        }

        /// <summary>The start bit as database files give it (the loaders turn Motorola ones over the same way).</summary>
        private static byte FileStartBit(CanFullSignal signal)
            => signal.ByteOrder == ByteOrder.Motorola ? (byte)(56 - (signal.StartBit / 8 * 16) + signal.StartBit) : signal.StartBit;

        /// <summary>Event args for a CAN database load.</summary>
        public class LoadCompleteEventArgs : EventArgs
        {
            public LoadCompleteEventArgs(FileInfo theFile, List<CanFullSignal> canSignals)
            {
                TheFile = theFile;
                CanSignals = canSignals;
            }

            /// <summary>The file loaded, or null when the load was aborted.</summary>
            public FileInfo TheFile { get; }

            /// <summary>The signals read, or null when the load failed or was aborted.</summary>
            public List<CanFullSignal> CanSignals { get; }
        }
    }
}
