/*
 * Loads CAN signal definitions from a DBC or REF file. It returns a success flag, the signals as
 * CAN FD signals, and the file's info. LoadFile picks a loader by extension. The REF path waits
 * synchronously for an event-based database load, while the DBC path reads the file directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Can_Fd_Files;

namespace Melmevo.WPF.Controls.CAN.Services
{
    public class FileService
    {
        public (bool LoadSuccess, List<CanFdFullSignal> LoadedSignals, FileInfo FileInfo) LoadFile(string filename)
        {
            //file exists
            if (!File.Exists(filename)) return (false, null, null);

            var extension = Path.GetExtension(filename);

            // Extensions are compared case-insensitively, so "bus.dbc" and "BUS.DBC" both go to
            // the DBC loader; any other extension fails with null results.
            if (string.Equals(extension, ".DBC", StringComparison.InvariantCultureIgnoreCase))
                return LoadDbcFile(filename);
            if (string.Equals(extension, ".REF", StringComparison.InvariantCultureIgnoreCase))
                return LoadRefFile(filename);
            return (false, null, null);
        }

        private (bool LoadSuccess, List<CanFdFullSignal> LoadedSignals, FileInfo FileInfo) LoadRefFile(string filename)
        {
            List<CanFullSignal> signals = new List<CanFullSignal>();
            FileInfo fileInfo = null;
            // Starts unsignaled; the calling thread blocks on it until the load-complete handler
            // sets it.
            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
            Task.Factory.StartNew(() =>
            {
                void OnCanDataBaseOnLoadComplete(object o, CanDataBase.LoadCompleteEventArgs e)
                {
                    // The handler removes itself from the static event, so repeated loads do not
                    // pile up handlers.
                    CanDataBase.LoadComplete -= OnCanDataBaseOnLoadComplete;
                    var canSignals = e.CanSignals;
                    var theFile = e.TheFile;
                    fileInfo = theFile;
                    // A failed load reports null signals, which count as none.
                    signals = canSignals ?? new List<CanFullSignal>();
                    manualResetEvent.Set();
                }

                // Subscribing before calling Load means a completion raised during Load is still
                // caught.
                CanDataBase.LoadComplete += OnCanDataBaseOnLoadComplete;
                CanDataBase.Load(filename);
            });
            manualResetEvent.WaitOne();

            // Success needs at least one signal and a file info; each signal is rewrapped as a
            // CanFdFullSignal marked IsRef.
            return (signals.Any() && fileInfo != null,
                signals.Select(s => new CanFdFullSignal(s.DataFrame, s.DataSignal) { IsRef = true }).ToList(), fileInfo);
        }

        private (bool LoadSuccess, List<CanFdFullSignal> LoadedSignals, FileInfo FileInfo) LoadDbcFile(string filename)
        {
            var canDataBaseConverter = new CanFdDbcFileReader(filename);
            var canDataBase = canDataBaseConverter.Load();
            // Success depends on the database having messages, while the returned list comes from
            // ToCanFdFullSignals.
            return (canDataBase.Messages.Any(), canDataBase.ToCanFdFullSignals(), new FileInfo(filename));
        }
    }
}
