/*
 * Loads the ASC files attached to a VBB file in parallel and keeps a list of CAN signals, decoded
 * from the first of those files through up to two DBC files (one for bus "1", one for bus "2"),
 * each with a selected flag the user can change. Load starts one background task per file and
 * registers for progress and bus messages on the default messenger. FileLoadProgressHandler counts
 * finished files and rebuilds the list through Refresh; once every file has completed, it sends
 * AscFilesLoadCompletedMessage and unregisters. PersistCurrentStateToEnableCancellation snapshots
 * the DBC paths and the selection so that Cancel can roll them back, while Commit discards the
 * snapshot and stops later loading. AscFileSignal is one entry of that list.
 */
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager.Sessions.Messages;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.SessionManager
{
    public class AscFileMapping : IDisposable
    {
        /// <summary>
        /// Counts files that reported Complete, compared with ascFiles.Count for IsFilesLoaded and
        /// for the final completion message; changed with Interlocked because each file loads on
        /// its own Task.Run task.
        /// </summary>
        private int filesLoadCompleteCount = 0;
        /// <summary>
        /// Counts files that finished either by completing or by cancellation; when it reaches the
        /// file count, isLoading is cleared, which also ends the wait in Dispose.
        /// </summary>
        private int filesLoadOrCancelCompleteCount = 0;
        private List<AscFile2> ascFiles;
        private bool isLoading = false;
        /// <summary>
        /// Set by Commit and never reset; once true, Load does nothing and Cancel no longer cancels
        /// loading or unregisters.
        /// </summary>
        private bool commitedOnce = false;
        private string vbbfile;
        private List<string> ascFileNames;
        
        /// <summary>
        /// Sync time of the first attached ASC file, AscFile2.SyncTime divided by 10000, written
        /// from a loading task.
        /// </summary>
        public double syncTime;

        //Backups
        string olddbc1File;
        string olddbc2File;
        /// <summary>
        /// Clones of the signal list; Cancel reads only their BusId, signal name and IsSelected.
        /// </summary>
        List<AscFileSignal> oldSignalList;

        public AscFileMapping(string vbbfile)
        {
            this.vbbfile = vbbfile;
            // The names are fixed here; Load creates one AscFile2 per name in this order, and the
            // first one decides SyncTime and is the only file Refresh reads.
            ascFileNames = new FileLoadService().GetAttachedAscFiles(vbbfile);
        }
        public string AscFileNamesAsText
        {
            get
            {
                if (AscFileNames != null)
                {
                    // Joins the names without folders, so C:\a\x.asc and D:\b\y.asc give
                    // "x.asc,y.asc"; the comma is added only once the accumulated string is
                    // non-empty.
                    return AscFileNames.Aggregate(string.Empty, (aggrString, item) => aggrString + (!string.IsNullOrEmpty(aggrString) ? "," : "") + Path.GetFileName(item));
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Before a Commit this also stops any loading and unregisters from the messenger, so later
        /// progress messages no longer change this object.
        /// </summary>
        public void Cancel()
        {
            if (!commitedOnce)
            {
                if (isLoading && ascFiles != null)
                {
                    ascFiles.ForEach(c => c.CancelCurrentAction());
                }

                isLoading = false;
                WeakReferenceMessenger.Default.UnregisterAll(this);
            }

            //restore backups
            if (olddbc1File != null || olddbc2File != null) 
            {
                // Fields are assigned directly, bypassing the setters, so the list is rebuilt by
                // one Refresh instead of one per path.
                dbc1File = olddbc1File;
                dbc2File = olddbc2File;
                Refresh();
                // Refresh keeps the current selection, so the saved flags are then copied onto
                // signals matching by bus id and signal name; signals without a match keep what
                // Refresh gave them.
                if (oldSignalList != null)
                {
                    foreach (var signal in oldSignalList)
                    {
                        var src = AvailableSignalList.Find(c=>c.BusId==signal.BusId && c.Signal.Name == signal.Signal.Name);
                        if (src!= null)
                        {
                            src.IsSelected = signal.IsSelected;
                        }
                    }
                }
                
            }
            else
            {
                // With no DBC path saved, every signal is deselected instead, even if a snapshot
                // was taken.
                AvailableSignalList?.ForEach(c => c.IsSelected = false);
            }
            olddbc1File = null;
            olddbc2File = null;
            oldSignalList = null;
        }

        public void Commit()
        {
            commitedOnce = true;
            //clear backups
            olddbc1File = null;
            olddbc2File = null;
            oldSignalList = null;
        }


        /// <summary>
        /// Must be called before the edits that Cancel should undo; the list is cloned so later
        /// selection changes do not reach the backup.
        /// </summary>
        public void PersistCurrentStateToEnableCancellation() 
        {
            olddbc1File = DBC1File;
            olddbc2File = DBC2File;
            oldSignalList = AvailableSignalList?.Select(c => c.Clone()).ToList();
        }

        public void Load()
        {
            if (!commitedOnce)
            {
                // A second call while loading, or after all files completed, does nothing; Cancel
                // clears isLoading, so a cancelled load can be started again with new AscFile2
                // objects.
                if (!IsFilesLoaded && !isLoading)
                {
                    // Handlers are registered before any task starts, so no early progress message
                    // is missed.
                    WeakReferenceMessenger.Default.Register<AscFile2.FilePerctageReadUpdateMessage>(this, FileLoadProgressHandler);
                    WeakReferenceMessenger.Default.Register<AscFile2.BusesInUseMessage>(this, BusesInUseMessageHandler);

                    filesLoadCompleteCount = 0;
                    filesLoadOrCancelCompleteCount = 0;
                    ascFiles = new List<AscFile2>();
                    // With no attached files isLoading stays false, and the empty ascFiles list
                    // makes IsFilesLoaded true at once, since 0 equals 0.
                    if (ascFileNames.Count > 0)
                    {
                        isLoading = true;
                    }
                    // All AscFile2 objects exist before any task runs, so ascFiles.Count is
                    // already final when the first progress message is compared with it.
                    foreach (string ascfile in ascFileNames)
                    {
                        ascFiles.Add(new AscFile2());
                    }
                    for (int i = 0; i < ascFileNames.Count; i++)
                    {
                        string ascfile = ascFileNames[i];
                        AscFile2 asf = ascFiles[i];

                        Task.Run(async () =>
                        {
                            await asf.LoadAsync(ascfile);
                            if (ascfile == ascFileNames[0])
                            {
                                // Only a file whose name equals the first entry sets syncTime; a
                                // SyncTime of 50000000 gives 5000.
                                syncTime = asf.SyncTime / 10000d;
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Receives BusesInUseMessage from any sender while registered; each bus key found turns
        /// its flag on for good and sends SignalsRefreshedMessage, so a message naming both buses
        /// sends two.
        /// </summary>
        private void BusesInUseMessageHandler(object recipient, AscFile2.BusesInUseMessage message)
        {
            if (message.Buses.ContainsKey("1"))
            {
                Bus1Applicable = true;

                WeakReferenceMessenger.Default.Send(new SignalsRefreshedMessage() { Sender = this });
            }

            if (message.Buses.ContainsKey("2"))
            {
                Bus2Applicable = true;
                WeakReferenceMessenger.Default.Send(new SignalsRefreshedMessage() { Sender = this });
            }
        }

        /// <summary>
        /// Selects only enabled signals, those the first ASC file actually holds.
        /// </summary>
        public void SelectAll(string busid)
        {
            AvailableSignalList?.Where(c => c.BusId == busid && c.IsEnabled).ForEach(c => c.IsSelected = true);
        }

        /// <summary>
        /// Deselects every signal on the bus, enabled or not.
        /// </summary>
        public void SelectNone(string busid)
        {
            AvailableSignalList?.Where(c => c.BusId == busid).ForEach(c => c.IsSelected = false);
        }

        void FileLoadProgressHandler(object recipient, AscFile2.FilePerctageReadUpdateMessage message)
        {
            // Both completion kinds count toward the end of loading; only Complete counts toward
            // IsFilesLoaded below.
            if (message.Status == AscFile2.FilePerctageReadUpdateMessage.LoadStatus.Complete || message.Status == AscFile2.FilePerctageReadUpdateMessage.LoadStatus.CancellationComplete)
            {
                Interlocked.Increment(ref filesLoadOrCancelCompleteCount);
            }

            //Refresh statistics only every 5%, or while an applicable bus has no signals yet
            bool refreshNeeded = true;
            // Refresh is skipped only when the rounded percentage is not a multiple of 5, the list
            // is non-empty and no applicable bus is still without signals. For example, 42.3
            // rounds to 42 and is skipped if both applicable buses have signals, while 44.6 rounds
            // to 45 and refreshes; Math.Round rounds halves to even, so 42.5 gives 42.
            if (Math.Round(message.PercentageRead) % 5 != 0 && AvailableSignalList != null && AvailableSignalList.Count != 0)
                if (!Bus1Applicable || AvailableSignalList == null || AvailableSignalList.Count(c => c.BusId == "1") != 0)
                    refreshNeeded = Bus2Applicable && AvailableSignalList != null && AvailableSignalList.Count(c => c.BusId == "2") == 0;

            if (refreshNeeded)
                Refresh();

            //Loading ends only when all the files have loaded or cancelled.
            if (filesLoadOrCancelCompleteCount == ascFiles.Count)
            {
                // Clearing this ends Dispose's wait loop and lets Load run again.
                isLoading = false;
            }

            if (message.Status == AscFile2.FilePerctageReadUpdateMessage.LoadStatus.Complete)
            {
                // The value returned by Interlocked.Increment is used, so of concurrent
                // completions only one sees the final count and sends the message.
                int loadedCount = Interlocked.Increment(ref filesLoadCompleteCount);
                // Runs on every Complete, whatever the percentage rule above decided.
                Refresh();
                if (loadedCount == ascFiles.Count)
                {
                    // Files that failed still count as complete; this only records whether any of
                    // them has a LoadException.
                    HasLoadException = ascFiles.Any(c => c.LoadException != null);

                    //Raise All files load completed message
                    WeakReferenceMessenger.Default.Send(new AscFilesLoadCompletedMessage() { Sender = this });
                  
                   
                    // A file that was cancelled keeps filesLoadCompleteCount below the total, so
                    // in that case this point is not reached and the handlers stay registered
                    // until Cancel unregisters them.
                    WeakReferenceMessenger.Default.UnregisterAll(this);
                }
            }
        }
        public bool Bus1Applicable { get; private set; }
        public bool Bus2Applicable { get; private set; }
        public bool IsFilesLoading
        {
            get { return isLoading; }
        }
        public bool HasLoadException { get; private set; }
        public bool IsFilesLoaded
        {
            get
            {
                return ascFiles != null && filesLoadCompleteCount == ascFiles.Count;
            }
        }
        public string VbbFile
        {
            get
            {
                return vbbfile;
            }
        }

        public double SyncTime
        {
            get
            {
                return syncTime;
            }
        }
        public List<string> AscFileNames
        {
            get
            {
                return ascFileNames;
            }
        }
        private string dbc1File;
        public string DBC1File
        {
            get
            {
                return dbc1File;
            }

            set
            {
                // Refresh runs only on a real change, so setting the same path again leaves the
                // list and its selection as they are.
                if (dbc1File != value)
                {
                    dbc1File = value;
                    Refresh();
                }
            }
        }

        private string dbc2File;
        public string DBC2File
        {
            get
            {
                return dbc2File;
            }

            set
            {
                if(dbc2File != value)
                {
                    dbc2File = value;
                    Refresh();
                }
            }
        }

        public List<AscFile2> AscFiles
        {
            get
            {
                return ascFiles;
            }
        }

        public List<AscFileSignal> AvailableSignalList { get; private set; }

        //making sure that setDbcLocker is implemented in thread safe manner. When the refresh is called by two parallel threads
        //the below semaphore will make sure that the active refresh is completed, before starting the next refresh.
        private SemaphoreSlim setDbcLocker = new SemaphoreSlim(1);
        /// <summary>
        /// Rebuilds AvailableSignalList from the first ASC file only. It clears that file's CAN
        /// signals, loads the DBC of each bus that has a path, then lists each database signal on a
        /// bus the file uses. A signal is enabled when the file holds one of the same name and
        /// group on that bus, and selected when it is enabled and was not unselected in the
        /// previous list. For example, a signal deselected on bus 1 stays deselected after a DBC
        /// change, while an enabled signal new to the list starts selected.
        /// </summary>
        private void Refresh()
        {
            if (ascFiles == null) return;
            AscFile2 firstAscFile = ascFiles.FirstOrDefault();
            if (firstAscFile == null) return;
            // The wait comes after the early returns, so those need no Release; the finally
            // releases it on every other path.
            setDbcLocker.Wait();

            try
            {
                if (firstAscFile != null)
                {
                    //first execute cleardbc in ascfile
                    firstAscFile.ClearAllCanSignals();


                    if (!string.IsNullOrEmpty(dbc1File))
                    {
                        firstAscFile.LoadDbcFile(dbc1File, "1");
                    }
                    if (!string.IsNullOrEmpty(dbc2File))
                    {
                        firstAscFile.LoadDbcFile(dbc2File, "2");
                    }
                    // Captured before the list is replaced; on the first Refresh the list is null
                    // and every enabled signal starts selected.
                    var notSelelectedOnBus1 = AvailableSignalList?.Where(c => c.IsSelected == false && c.BusId == "1").Select(g => (g.Signal.Name, g.Signal.Group)).ToList();
                    var notSelelectedOnBus2 = AvailableSignalList?.Where(c => c.IsSelected == false && c.BusId == "2").Select(g => (g.Signal.Name, g.Signal.Group)).ToList();
                    AvailableSignalList = firstAscFile.DataBaseSignals.SelectMany(bussignal => bussignal.Value.Select(signal =>
                    {
                        var result = firstAscFile.AvailableCanSignals.Where(f => f.Key == bussignal.Key).Any(c => c.Value.Any(d => d.Name == signal.Name && d.Group == signal.Group)); 
                        // A bus key other than "1" or "2" is never selected.
                        bool issel = result &&
                        ((bussignal.Key == "1" && (notSelelectedOnBus1 == null || !notSelelectedOnBus1.Any(c => c.Name == signal.Name && c.Group == signal.Group))) || (bussignal.Key == "2" && (notSelelectedOnBus2 == null || !notSelelectedOnBus2.Any(c => c.Name == signal.Name && c.Group == signal.Group))));
                        // Signals of a bus key missing from the file's Buses give null and are
                        // filtered out below.
                        if (firstAscFile.Buses.ContainsKey(bussignal.Key))
                            return new AscFileSignal()
                            {
                                BusId = bussignal.Key,
                                Signal = signal,
                                BusName = firstAscFile.Buses[bussignal.Key],
                                IsSelected = issel,
                                IsEnabled = result,
                            };
                        return null;
                    }
                    )).Where(g => g != null).ToList();

                    //Send message to indicate that signal list has been refreshed.
                    WeakReferenceMessenger.Default.Send(new SignalsRefreshedMessage() { Sender = this });
                }

            }
            finally
            {
                setDbcLocker?.Release();
            }
        }
        
        /// <summary>
        /// Cancels any loading, then blocks the calling thread, polling every 100 ms, until the
        /// progress handler clears isLoading after every file reports completion or cancellation;
        /// only then are the files disposed.
        /// </summary>
        public void Dispose()
        {
            if (isLoading)
            {
                ascFiles?.ForEach(c => 
                {
                    c?.CancelCurrentAction();
                });
            }

            while (isLoading)
            {
                System.Threading.Thread.Sleep(100);
            }
    
            ascFiles?.ForEach(f => 
            { 
                f?.Dispose();
            });
        }
    } 

    /// <summary>
    /// One row of the signal list: a database signal on a bus, where IsEnabled means the first ASC
    /// file holds it and IsSelected is the user's choice.
    /// </summary>
    public class AscFileSignal
    {
        public string BusId { get; set; }
        public string BusName { get; set; }
        public CanFullSignal Signal { get; set; }
        public bool IsSelected { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The clone shares the same Signal instance and leaves IsEnabled false; Cancel reads only
        /// BusId, Signal.Name and IsSelected from it.
        /// </summary>
        internal AscFileSignal Clone() => new AscFileSignal()
        {
            BusId = BusId,
            BusName = BusName,
            Signal = Signal,
            IsSelected = IsSelected
        };
    }

}
