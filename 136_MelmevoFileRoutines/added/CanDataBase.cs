using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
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
