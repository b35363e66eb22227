/*
 * Merges several exported files into one output file by making concurrent FileSave calls, one per
 * source file, take turns in the order a MultipleFileInfo lists them. The first call that finds no
 * queue builds a static queue of file names and fixes the shared output path. Each thread then
 * waits on one monitor until the head of the queue matches its own thread name. The thread whose
 * turn it is appends its samples through SaveToVbo, with only the first writing the header, then
 * advances the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using Melmevo.FileRoutines;
using Melmevo.VBoxFileProcessor.Persistence;
using Melmevo.VBoxFileProcessor.MultiVboExport.Properties;

namespace Melmevo.VBoxFileProcessor.MultiVboExport
{
    using Melmevo.DataSource;

    using static Melmevo.FileRoutines.MelmevoDataFile;

    [FileProcessorExport]
    public class MultiVboExport : FileProcessorExportBase
    {
        public override string FileExtension => "mvbo";

        public override string FileTypeDescription => MultiVboExportResources.Description;

        public override bool IsPublic => false;

        public override VBoxChannel RequiredStandardChannel => (VBoxChannel)15;

        protected override string DefaultSoftware => string.Empty;

        protected override string DefaultSoftwareExeFileName => string.Empty;

        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Name of the source file whose thread may write next; FileSave compares it against thread
        /// names.
        /// </summary>
        private static string nowServing = string.Empty;

        private static readonly object lockObject = new object();

        /// <summary>
        /// False until the first file of a batch is written, so later files append without the
        /// header.
        /// </summary>
        private static bool headerWritten;

        /// <summary>
        /// Taken from the call that built the queue; export paths passed to later calls are not
        /// used.
        /// </summary>
        private static string outputFilename = string.Empty;

        private static Queue<string> workQueue;

        public override void FileSave(ParsedData originalFileData, File.Details modifiedFileDetails, IEnumerable<Sample> modifiedFileSamples, string exportFileNameFullPath, Func<double, bool> progressPercentageReceiver)
        {
            // Threads are matched to queue entries by name, so an unnamed thread takes the
            // original file's name.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = originalFileData.Details.TheFile.Name;

            // Non-blocking attempt: if another thread holds the lock, this call skips batch setup
            // and goes straight to waiting.
            if (Monitor.TryEnter(lockObject))
            {
                try
                {
                    if (workQueue == null)
                    {
                        var testObject = modifiedFileDetails.CustomObject as MultipleFileInfo;
                        if (testObject != null)
                        {
                            workQueue = new Queue<string>(testObject.FileInfos.Count);
                            foreach (var fileInfo in testObject.FileInfos)
                            {
                                workQueue.Enqueue(fileInfo.Name);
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

            Monitor.Enter(lockObject);

            try
            {
                // Refills the turn if it is empty, for example when a batch was set up without the
                // lock being taken here.
                if (string.IsNullOrEmpty(nowServing))
                {
                    if (workQueue?.Count > 0)
                    {
                        nowServing = workQueue.Dequeue();
                    }
                }

                // Monitor.Wait releases the lock while waiting and rechecks at least once a
                // second, so a turn is noticed even if no pulse arrives.
                while (nowServing != Thread.CurrentThread.Name)
                {
                    Monitor.Wait(lockObject, 1000);
                }

                SaveToVbo(originalFileData, modifiedFileSamples, outputFilename, progressPercentageReceiver, headerWritten);
                headerWritten = true;
                // Wakes every waiting thread so each rechecks whose turn it is once this thread
                // exits the lock.
                Monitor.PulseAll(lockObject);
            }
            finally
            {
                // Runs even if saving threw, so the next file still gets its turn. With files A, B
                // and C: after A writes, B is dequeued; after B writes, C is dequeued and the
                // now-empty queue is set to null, so the next batch is rebuilt.
                if (workQueue?.Count > 0)
                {
                    nowServing = workQueue.Dequeue();
                }

                if (workQueue?.Count == 0)
                {
                    workQueue = null;
                }

                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Saves a new VBO file, taking data from the samples, header data from the
        /// original file.
        /// Will silently not write the file if the samples collection is null.
        /// </summary>
        /// <param name="file">The original data file that contained the data.</param>
        /// <param name="samples">Samples to save to the new file.</param>
        /// <param name="fileName">Name of the file to save to.</param>
        /// <param name="progressReportReceiver">Delegate to receive % file processed progress.</param>
        /// <param name="doNotWriteHeader">Set to true to not write the file header.</param>
        private static void SaveToVbo(ParsedData file, IEnumerable<Sample> samples, string fileName, Func<double, bool> progressReportReceiver = null, bool doNotWriteHeader = false)
        {
            if (samples == null)
            {
                return;
            }

            // Opens in append mode, so each file's rows follow the previous ones in the shared
            // output.
            using (TextWriter writer = new StreamWriter(fileName, true, Encoding.GetEncoding(1252)))
            {
                if (!doNotWriteHeader)
                {
                    // Uses the original file's creation line when there is one; otherwise it
                    // builds one from the current date and time.
                    var fileCreationString = !string.IsNullOrEmpty(file?.Details?.CreationDateTime)
                                                 ? file.Details.CreationDateTime
                                                 : $"File created on {DateTime.Today.ToString("dd/MM/yyyy")} at {DateTime.Now.ToString("hh:mm:ss tt")}";
                    writer.WriteLine(fileCreationString);

                    // Write the empty line after the second header row, which we have not backed up.
                    writer.WriteLine();
                }

                // WriteData comes from the static MelmevoDataFile import and is also told whether
                // the header was skipped.
                WriteData(writer, file, samples, progressReportReceiver, doNotWriteHeader);
            }
        }
    }
}
