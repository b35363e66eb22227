/*
 * Loads a .vbo or .vbb file through a LoadDataFile background worker and turns that worker's
 * PropertyChanged notifications into this reader's ProgressChanged and LoadComplete events. Load
 * resets all per-load state, creates the worker and subscribes loadDataFile_PropertyChanged, which
 * stores the parsed data when the worker reports its Result. The cancelled and cancelling flags
 * are shared between Cancel and that handler to decide whether a finished load is reported or
 * discarded. Static helpers edit the extra sections of file details (session data, avi file base)
 * before Save writes the data back asynchronously. Dispose and the finalizer close any lazy-load
 * reader left open.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Melmevo.FileRoutines
{
    public partial class VBOReader : IDisposable
    {
        /// <summary>
        /// Section name that AddAviFileBase looks for and creates in the details' extra sections.
        /// </summary>
        internal const string AVISectionName = "[avi]";
        public const string SessionDataSection = "[SessionData]";
        /// <summary>
        /// Stands in for CRLF inside session data values, so each key and value pair stays on a
        /// single section line.
        /// </summary>
        public const string CarriageReturnReplacementString = "<CRLF>";
        readonly bool lazyLoad = true;

        /// <summary>
        /// Bitwise OR of every RequiredChannel value, passed to each LoadDataFile so a load asks
        /// for all channels.
        /// </summary>
        static readonly RequiredChannel allChannels;

        static VBOReader()
        {
            allChannels = RequiredChannel.None;
            foreach (RequiredChannel r in Enum.GetValues(typeof(RequiredChannel)))
            {
                allChannels = allChannels | r;
            }
        }

        private readonly string vboFilename;
        private bool cancelled;
        private bool cancelling;
        private ParsedData filedata;
        /// <summary>
        /// Cached result of FileDetails, built on first read after a load; Load sets it back to
        /// null.
        /// </summary>
        private MelmevoDataFile.File.Details filedetails = null;
        private LoadDataFile loadDataFile;
        private Action saveCallBack;

        public VBOReader(string VboFilename, bool LazyLoad = true)
        {
            vboFilename = VboFilename;
            lazyLoad = LazyLoad;
        }

        /// <summary>
        /// Does the same as Dispose; each path nulls the reader after closing it, so running both
        /// closes it only once.
        /// </summary>
        ~VBOReader()
        {
            if (filedata != null && filedata.lazyLoadDataReader != null)
            {
                filedata.lazyLoadDataReader.Close();
                filedata.lazyLoadDataReader = null;
            }
        }

        public event EventHandler<LoadCompleteEventArgs> LoadComplete;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public Exception Error { get; private set; }
        public bool Cancelled { get { return cancelled; } }
        public ParsedData FileData { get { return filedata; } }
        public MelmevoDataFile.File.Details FileDetails
        {
            get
            {
                if (filedetails == null && filedata != null)
                {
                    // Cloned once and cached, so later reads return the same object until the next
                    // Load.
                    filedetails = filedata.Details.Clone() as MelmevoDataFile.File.Details;
                }

                return filedetails;
            }
        }
        public bool LoadedDetails { get { return filedata != null && filedata.Details != null; } }
        public bool Processed { get; set; }
        public string VBOFileName { get { return vboFilename; } }

        /// <summary>
        /// For .vbb files the load ends at once and LoadComplete is raised with null; for other
        /// files only a request is recorded, which the handler acts on when the worker reports its
        /// Result.
        /// </summary>
        public void Cancel()
        {
            if (vboFilename.EndsWith(".vbb", StringComparison.OrdinalIgnoreCase))
            {
                cancelled = true;
                cancelling = false;
                LoadComplete?.Invoke(this, new LoadCompleteEventArgs(null));
            }
            else
            {
                cancelling = true;
            }
        }

        public void Dispose()
        {
            if (filedata != null && filedata.lazyLoadDataReader != null)
            {
                filedata.lazyLoadDataReader.Close();
                filedata.lazyLoadDataReader = null;
            }
        }

        public Action<List<VbbFile.ChannelDefinition>> AvailableVbbChannelsUpdated { get; set; }

        public Action<double> VbbLoadProgress { get; set; }

        /// <summary>
        /// Returns false only when the file does not exist; true means a load was started, and its
        /// outcome arrives later through LoadComplete.
        /// </summary>
        public bool Load()
        {
            MelmevoDataFile.MelmevoDataFile.silent = true;
            ParsedData parsedData = null;
            cancelling = false;
            cancelled = false;
            filedata = null;
            filedetails = null;
            Processed = false;
            if (!System.IO.File.Exists(vboFilename))
            {
                return false;
            }

            // Detaches from the previous worker so its late notifications cannot change this
            // reader's state.
            if (loadDataFile != null)
            {
                loadDataFile.PropertyChanged -= this.loadDataFile_PropertyChanged;
            }

            // The worker is created before the handler is attached; a load that has already ended
            // tells the handler as it is attached.
            loadDataFile = new LoadDataFile(vboFilename, allChannels,
                RequiredCalculatedChannel.None,
                true, ref parsedData, true,
                lazyLoad, false, null)
            {
                AvailableVbbChannelsUpdated = AvailableVbbChannelsUpdated,
                VbbLoadProgress = VbbLoadProgress
            };

            loadDataFile.PropertyChanged += this.loadDataFile_PropertyChanged;
            return true;
        }

        public void Save(Action CallBack)
        {
            saveCallBack = CallBack;
            MelmevoDataFile.MelmevoDataFile.silent = true;
            // The worker reports back through SaveComplete, which runs the caller's callback once
            // and then clears it.
            MelmevoDataFile.MelmevoDataFile.SaveToVboAsync(this.filedata, vboFilename, this.SaveComplete, null, null);
        }

        void SaveComplete(string obj)
        {
            this.saveCallBack?.Invoke();
            this.saveCallBack = null;
        }

        public void AddOrAmendSessionData(string Key, string Value)
        {
            // Edits the loaded FileData.Details directly, not the cached FileDetails object;
            // FileData must already be loaded.
            AddOrAmendSessionData(FileData.Details, Key, Value);
        }

        public static void AddAviFileBase(MelmevoDataFile.File.Details details, string aviFileBase, string aviFileExt)
        {
            if (details.ExtraSections == null)
            {
                details.ExtraSections = new List<MelmevoDataFile.File.Section>();
            }

            // Adds a section only when no [avi] section exists, so an existing one is never
            // changed. For example, extension ".mp4" gives lines "base" then "mp4", while ".AVI"
            // or an empty extension gives only "base"; a lone "." is kept as it is.
            if (details.ExtraSections.All(c => c.Name != AVISectionName))
            {
                var lines = new List<string>();
                lines.Add(aviFileBase);
                if (!string.IsNullOrEmpty(aviFileExt) && aviFileExt.ToUpper() != ".AVI")
                {
                    if (aviFileExt.StartsWith(".") && aviFileExt.Length > 1)
                    {
                        lines.Add(aviFileExt.Substring(1));
                    }
                    else
                    {
                        lines.Add(aviFileExt);
                    }
                }

                var aviSection = new MelmevoDataFile.File.Section(AVISectionName, lines);
                details.ExtraSections.Add(aviSection);
            }
        }

        /// <summary>
        /// Drops every line whose text before the first colon equals Key ignoring case, keeps lines
        /// with no colon, then appends Key:Value at the end. For example, lines "Driver:A" and
        /// "Notes:x" with Key "driver" and Value "B" become "Notes:x" and "driver:B"; a null Value
        /// gives "driver:".
        /// </summary>
        public static void AddOrAmendSessionData(MelmevoDataFile.File.Details details, string Key, string Value)
        {
            if (!string.IsNullOrEmpty(Value))
            {
                Value = Value.Replace("\r\n", CarriageReturnReplacementString);
            }

            if (details.ExtraSections == null)
            {
                details.ExtraSections = new List<MelmevoDataFile.File.Section>();
            }

            var sessionDataSection = details.ExtraSections.FirstOrDefault(c => c.Name == VBOReader.SessionDataSection);
            if (sessionDataSection == null)
            {
                sessionDataSection = new MelmevoDataFile.File.Section(SessionDataSection);
                details.ExtraSections.Add(sessionDataSection);
            }

            var lines = new List<string>(sessionDataSection.Lines.Count);
            foreach (var originalLine in sessionDataSection.Lines)
            {
                var line = originalLine;
                int i = originalLine.IndexOf(':');
                if (i != -1)
                {
                    string k = originalLine.Substring(0, i);
                    if (string.Compare(k, Key, true) == 0)
                    {
                        continue;
                    }
                }
                lines.Add(line);
            }

            lines.Add(Key + ":" + Value);
            sessionDataSection.Lines = lines;
        }

        /// <summary>
        /// Replaces all session data lines with the given list, creating the section first if
        /// needed.
        /// </summary>
        public static void SetSessionData(MelmevoDataFile.File.Details details, List<string> SessionDataLines)
        {
            if (details.ExtraSections == null)
            {
                details.ExtraSections = new List<MelmevoDataFile.File.Section>();
            }

            var sessionDataSection = details.ExtraSections.FirstOrDefault(c => c.Name == VBOReader.SessionDataSection);
            if (sessionDataSection == null)
            {
                sessionDataSection = new MelmevoDataFile.File.Section(SessionDataSection);
                details.ExtraSections.Add(sessionDataSection);
            }

            // A null list becomes an empty one, so the section is cleared rather than given no
            // lines.
            if (SessionDataLines == null)
            {
                SessionDataLines = new List<string>();
            }

            sessionDataSection.Lines = SessionDataLines;
        }

        /// <summary>
        /// Progress is hidden while a cancel is pending; a Result is ignored once cancelled is set,
        /// for example after a .vbb Cancel has already raised LoadComplete.
        /// </summary>
        private void loadDataFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var bgWorker = (LoadDataFile)sender;
            //Update progress
            if (e.PropertyName == "PercentComplete" && !cancelling)
            {
                ProgressChanged?.Invoke(null,
                    new ProgressChangedEventArgs(bgWorker.PercentComplete,
                    new Events.FileRoutinesUserState(bgWorker.TheFile, bgWorker.Status)));
            }
            //Load complete of requested file
            else if (e.PropertyName == "Result" && !cancelled)
            {
                // A pending cancel or a worker error both end the load as cancelled, with the
                // error (if any) exposed through Error and a null result.
                if (cancelling || bgWorker.Error != null)
                {
                    Error = bgWorker.Error;
                    cancelled = true;
                    cancelling = false;
                    LoadComplete?.Invoke(this, new LoadCompleteEventArgs(null));
                }
                else
                {
                    filedata = bgWorker.Result;
                    // Progress is reset to zero with an empty status before LoadComplete carries
                    // the parsed data.
                    ProgressChanged?.Invoke(this,
                        new ProgressChangedEventArgs(0,
                        new Events.FileRoutinesUserState(bgWorker.TheFile, String.Empty)));
                    LoadComplete?.Invoke(this, new LoadCompleteEventArgs(bgWorker.Result));
                }
            }
        }
    }
}
