using System.ComponentModel;
using System.IO;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Base of the classes that load or save a file on a background worker and report the result
    /// through PropertyChanged.
    /// </summary>
    public abstract class FileBase : INotifyPropertyChanged
    {
        /// <summary>The worker that does the load or save.</summary>
        protected BackgroundWorker bw;

        /// <summary>The file being loaded or saved.</summary>
        public FileInfo TheFile { get; private set; }

        /// <summary>An already opened stream to use instead of the file, or null.</summary>
        protected Stream FileStream { get; set; }

        /// <summary>The text describing what the worker is doing.</summary>
        public string Status { get; private set; }

        /// <summary>How much of the work is done, 0 to 100, as the worker reports it.</summary>
        public int PercentComplete { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Sets the file and starts the worker with the given handlers.
        /// </summary>
        protected void Initialise(string fileName, string status, DoWorkEventHandler doWork, RunWorkerCompletedEventHandler workCompleted)
        {
            TheFile = new FileInfo(fileName);
            Status = status;
            bw = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            bw.ProgressChanged += (s, e) =>
            {
                PercentComplete = e.ProgressPercentage;
                OnPropertyChanged(nameof(PercentComplete));
            };
            bw.DoWork += doWork;
            bw.RunWorkerCompleted += workCompleted;
            bw.RunWorkerAsync();
        }

        /// <summary>Asks the worker to stop.</summary>
        public void Cancel() => bw?.CancelAsync();
    }
}
