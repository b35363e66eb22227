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
    public static partial class CanDataBase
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
