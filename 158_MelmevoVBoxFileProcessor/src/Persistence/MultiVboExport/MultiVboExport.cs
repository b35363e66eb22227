using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.VBoxFileProcessor.Persistence.MultiVboExport.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;


namespace Melmevo.VBoxFileProcessor.Persistence.MultiVboExport
{
    [FileProcessorExport]
    public class MultiVboExport : FileProcessorExportBase
    {
        #region Synchroniser
        private static string nowServing = string.Empty;
        private static readonly object lockObject = new object();
        private static string outputFilename = string.Empty;
        private static bool headerWritten = false;
        private static Queue<string> workQueue;

        /// <inheritdoc/>
        public override void FileSave(MelmevoDataFile.ParsedData originalFileData,
            MelmevoDataFile.File.Details modifiedFileDetails, IEnumerable<Sample> modifiedFileSamples,
            string exportFileNameFullPath, Func<double, bool> progressPercentageReceiver)
        {
            // The thread name is the key the queue is matched against, so it must equal the
            // recording's file name; a thread that already has a name keeps it and may never be
            // served.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = originalFileData.Details.TheFile.Name;

            // This is intended to be the single thread which will initialise the queue of files to be output.
            if (Monitor.TryEnter(lockObject))
            {
                try
                {
                    // Only the first caller of a run builds the queue; later callers find it set,
                    // or find the lock busy and skip ahead to wait.
                    if (workQueue == null)
                    {
                        var multiFileInfo = modifiedFileDetails.CustomObject as VBoxFileProcessor.MultipleFileInfo;
                        if (multiFileInfo != null)
                        {
                            workQueue = new Queue<string>(multiFileInfo.FileInfos.Count);
                            foreach (var info in multiFileInfo.FileInfos)
                            {
                                workQueue.Enqueue(info.Name);
                            }
                            nowServing = workQueue.Dequeue();
                            outputFilename = exportFileNameFullPath;
                            headerWritten = false;
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
            }

            // Enter the lock indiscriminately, and wait until this file is next, then write it out.
            Monitor.Enter(lockObject);
            try
            {
                // Covers a run where the turn was cleared but files are still queued.
                if(string.IsNullOrEmpty(nowServing) && workQueue?.Count > 0)
                {
                    nowServing = workQueue.Dequeue();
                }
                // Threads queue up in the order of MultipleFileInfo.FileInfos, matched by thread
                // name, so a file whose name is not in that list would wait here forever. The
                // one-second timeout re-checks even if a pulse is missed.
                while (nowServing != Thread.CurrentThread.Name) { Monitor.Wait(lockObject, 1000); }

                SaveToVbo(originalFileData, modifiedFileSamples, outputFilename, progressPercentageReceiver, headerWritten);
                // Set after the first file so every later file appends its data without the
                // header.
                headerWritten = true;

                Monitor.PulseAll(lockObject);
            }
            finally
            {
                // The turn moves on in finally, so a failed save still hands over to the next file
                // rather than leaving the others blocked. The queue is cleared after the last file
                // has been written (not when its turn is given), so the next export starts a new
                // run and a last file that arrives late does not start one.
                if (workQueue?.Count > 0)
                    nowServing = workQueue.Dequeue();
                else if (workQueue?.Count == 0)
                    workQueue = null;
                Monitor.Exit(lockObject);
            }

        }
        #endregion
        /// <inheritdoc/>
        public override string FileExtension => "mvbo";

        /// <inheritdoc/>
        public override string FileTypeDescription => MultiVboExportResources.Description;

        /// <inheritdoc/>
        public override bool IsPublic => false;

        /// <inheritdoc />
        public override VBoxChannel RequiredStandardChannel => VBoxChannel.Satellites | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude;

        /// <inheritdoc />
        protected override string DefaultSoftware => string.Empty;

        /// <inheritdoc />
        protected override string DefaultSoftwareExeFileName => string.Empty;

        /// <inheritdoc />
        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles => string.Empty;

        private static void SaveToVbo(
            MelmevoDataFile.ParsedData file,
            IEnumerable<Sample> samples,
            string fileName,
            Func<double, bool> progressReportReceiver = null,
            bool doNotWriteHeader = false
        )
        {
            if (samples == null)
                return;

            // Appending means the output file must be new or empty at the start of a run, or the
            // data lands after older content.
            using (TextWriter stream = new StreamWriter(fileName, true, Encoding.GetEncoding(1252)))
            {
                if (!doNotWriteHeader)
                {
                    // Falls back to a generated creation line when the recording has none.
                    stream.WriteLine(!string.IsNullOrEmpty(file?.Details?.CreationDateTime) ? file.Details.CreationDateTime :
                    $"File created on {DateTime.Today.ToString("dd/MM/yyyy")} at {DateTime.Now.ToString("hh:mm:ss tt")}");
                    stream.WriteLine();
                }

                MelmevoDataFile.MelmevoDataFile.WriteData(stream, file, samples, progressReportReceiver, doNotWriteHeader);
            }
        }
    }
}
