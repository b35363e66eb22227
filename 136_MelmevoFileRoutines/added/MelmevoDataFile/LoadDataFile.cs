using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// Loads one data file, in the background or at once, and reports PercentComplete, Status and
    /// finally Result (or Error) through PropertyChanged.
    /// </summary>
    public class LoadDataFile : INotifyPropertyChanged
    {
        private readonly RequiredChannel requiredChannels;
        private readonly RequiredCalculatedChannel requiredCalculatedChannels;
        private readonly BackgroundWorker worker;
        private int percentComplete;
        private string status = string.Empty;
        private ParsedData result;

        /// <summary>
        /// Starts loading fileName. When runInBackground is false the load runs now and data holds
        /// the result on return; otherwise data is left as it is and Result is raised later.
        /// </summary>
        public LoadDataFile(string fileName, RequiredChannel requiredChannels, RequiredCalculatedChannel requiredCalculatedChannels,
            bool runInBackground, ref ParsedData data, bool loadCanChannels, bool lazyLoad, bool reportErrors, Action<ParsedData> loadComplete)
        {
            TheFile = new FileInfo(fileName);
            this.requiredChannels = loadCanChannels ? requiredChannels | RequiredChannel.Can : requiredChannels & ~RequiredChannel.Can;
            this.requiredCalculatedChannels = requiredCalculatedChannels;
            LoadCompleteAction = loadComplete;

            if (!runInBackground)
            {
                Run();
                data = result;
                return;
            }

            worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            worker.DoWork += (s, e) => e.Result = Load(p => worker.ReportProgress(p), () => worker.CancellationPending);
            worker.ProgressChanged += (s, e) => PercentComplete = e.ProgressPercentage;
            worker.RunWorkerCompleted += (s, e) =>
            {
                Error = e.Error;
                Result = e.Error == null && !e.Cancelled ? e.Result as ParsedData : null;
            };
            Status = "Loading " + TheFile.Name;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A handler attached after a background load has already ended (the owner attaches it once
        /// the constructor has started the worker) is told of the result at once, so no completion is lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                bool ended;
                lock (completionLock)
                {
                    propertyChanged += value;
                    ended = hasEnded;
                }

                if (ended)
                    value?.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
            }
            remove { lock (completionLock) propertyChanged -= value; }
        }

        private readonly object completionLock = new object();
        private PropertyChangedEventHandler propertyChanged;
        private bool hasEnded;

        public FileInfo TheFile { get; }

        public Exception Error { get; private set; }

        public Action<List<VbbFile.ChannelDefinition>> AvailableVbbChannelsUpdated { get; set; }

        public Action<double> VbbLoadProgress { get; set; }

        private Action<ParsedData> LoadCompleteAction { get; }

        public int PercentComplete
        {
            get => percentComplete;
            private set { percentComplete = value; OnPropertyChanged(nameof(PercentComplete)); }
        }

        public string Status
        {
            get => status;
            private set { status = value; OnPropertyChanged(nameof(Status)); }
        }

        /// <summary>The loaded file; raised once when the load ends (null after an error).</summary>
        public ParsedData Result
        {
            get => result;
            private set
            {
                PropertyChangedEventHandler handlers;
                lock (completionLock)
                {
                    result = value;
                    hasEnded = true;
                    handlers = propertyChanged;
                }

                handlers?.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
                LoadCompleteAction?.Invoke(value);
            }
        }

        public void Cancel() => worker?.CancelAsync();

        private void Run()
        {
            try
            {
                Result = Load(p => PercentComplete = p, () => false);
            }
            catch (Exception ex)
            {
                Error = ex;
                Result = null;
            }
        }

        private ParsedData Load(Action<int> progress, Func<bool> cancelled)
        {
            if (!string.Equals(TheFile.Extension, ".vbo", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Not a VBO file: " + TheFile.Name);

            var data = VboFileReader.Read(TheFile.FullName, requiredChannels, progress, cancelled);
            if (data != null && requiredCalculatedChannels != RequiredCalculatedChannel.None)
                Calculate.AddCalculatedChannels(data, requiredCalculatedChannels);
            return data;
        }

        private void OnPropertyChanged(string name) => propertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
