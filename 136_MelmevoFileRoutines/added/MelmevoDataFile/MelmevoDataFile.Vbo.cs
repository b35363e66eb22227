using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class MelmevoDataFile
    {
        /// <summary>When set, loads and saves report problems to the caller only, not to the user.</summary>
        internal static bool silent;

        private static bool? needQuotes;

        private static readonly object readAviFilesLock = new object();
        private static string nextReadAviFilesFileName;
        private static Action<ReadAviFilesCompleteEventArgs> nextReadAviFilesComplete;
        private static BackgroundWorker readAviFilesWorker;

        private static BackgroundWorker ReadAviFilesWorker
        {
            get
            {
                if (readAviFilesWorker == null)
                {
                    readAviFilesWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
                    readAviFilesWorker.DoWork += ReadAviFilesDoWork;
                    readAviFilesWorker.RunWorkerCompleted += ReadAviFilesCompleted;
                }
                return readAviFilesWorker;
            }
        }

        private sealed class ReadAviFilesArgs
        {
            internal ReadAviFilesArgs(string fileName, List<string> aviFiles, Action<ReadAviFilesCompleteEventArgs> complete)
            {
                FileName = fileName;
                AviFiles = aviFiles;
                Complete = complete;
            }

            internal string FileName { get; }
            internal List<string> AviFiles { get; }
            internal Action<ReadAviFilesCompleteEventArgs> Complete { get; }
        }

        /// <summary>
        /// Lists the distinct video files named by the [avi] section and the avifileindex column.
        /// </summary>
        private static void ReadAviFilesDoWork(object sender, DoWorkEventArgs e)
        {
            var args = (ReadAviFilesArgs)e.Argument;
            var data = VboFileReader.Read(args.FileName, RequiredChannel.AviFiles | RequiredChannel.Can, null, () => ((BackgroundWorker)sender).CancellationPending);
            if (data == null) { e.Cancel = true; e.Result = args; return; }
            var index = data.Data.Can?.FirstOrDefault(c => string.Equals(c.Name, "avifileindex", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(data.Details.AVIFileBase) && index != null)
            {
                string ext = string.IsNullOrEmpty(data.Details.AVIFileExtension) ? "avi" : data.Details.AVIFileExtension;
                foreach (var i in index.Data.Select(v => (int)(double)v).Distinct())
                    args.AviFiles.Add(data.Details.AVIFileBase + i.ToString("0000") + "." + ext);
            }
            e.Result = args;
        }

        private static void ReadAviFilesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ReadAviFilesArgs args = e.Error == null ? e.Result as ReadAviFilesArgs : null;
            if (args != null && !e.Cancelled)
                args.Complete(new ReadAviFilesCompleteEventArgs(args.FileName, args.AviFiles));

            string nextFile;
            Action<ReadAviFilesCompleteEventArgs> nextComplete;
            lock (readAviFilesLock)
            {
                nextFile = nextReadAviFilesFileName;
                nextComplete = nextReadAviFilesComplete;
            }
            if (nextComplete != null)
                ReadAviFiles(nextFile, nextComplete);
        }

        /// <summary>
        /// The newest ".rcf" configuration file in the log's folder, or an empty string.
        /// </summary>
        private static string FindConfigFileInDirectory(DirectoryInfo directory)
        {
            var newest = directory.GetFiles("*.rcf").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            return newest == null ? string.Empty : newest.FullName;
        }
    }
}
