/*
 * Starts loading a data file, asking for a path through an open-file dialog when none is given,
 * and picks a loader from the file's extension. VBO, CIR and DBN files are parsed on a
 * BackgroundWorker, and this class turns the worker's progress and completion into its own events.
 * RCF, PDF and TXT files are reported at once without parsing. The file and parsedData stored by a
 * call are read again later by the completion handler, so they belong to the most recent call. A
 * second entry point reads one named section on a worker, and CalculateLogRate derives a logging
 * rate from the UTC times held in parsedData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Text;
using Melmevo.DataTypes;
using Melmevo.Global;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// This is the LoadMelmevoDataFile class.
    /// </summary>
    internal class LoadMelmevoDataFile
    {
        /// <summary>
        /// Raised with the final status of a load: finished, aborted, failed, no file chosen, or,
        /// for RCF, PDF and TXT, passed on unparsed.
        /// </summary>
        internal event EventHandler<FileStatusCompleteEventArgs> NewMelmevoDataFileLoaded;
        internal event EventHandler<FileProgressEventArgs> NewMelmevoDataFileProgress;
        /// <summary>
        /// Raised only when a section read finishes without cancellation or error, and it carries
        /// the lines that read returned.
        /// </summary>
        internal event EventHandler<FileSectionCompleteEventArgs> NewMelmevoDataFileSectionLoaded;

        /// <summary>
        /// A new worker is created for every load or section read, so this field refers only to the
        /// most recent one.
        /// </summary>
        internal BackgroundWorker fileLoader;
        private FileInfo file;
        /// <summary>
        /// Kept from LoadNewMelmevoDataFile so that the completion handler can write the file name
        /// and directory into its FileDetails.
        /// </summary>
        parsedData ParsedData;

        private FileStream newFileStream;

        /// <summary>
        /// This routine loads a Melmevo Data File
        /// </summary>
        /// <param name="data">This parameter contains the parsedData class used for reading Melmevo Data Files</param>
        /// <param name="FileName">The file to load.  If empty, the user is asked to select a file.</param>
        /// <param name="InitialFolder">The folder the file dialog starts in.</param>
        /// <param name="filetypes">The file types offered in the file dialog.</param>
        internal void LoadNewMelmevoDataFile(parsedData data, String FileName, String InitialFolder, params FileType[] filetypes)
        {
            ParsedData = data;

            //Check to see if we want the file name back or not
            if (FileName == String.Empty)
            {
                // Each requested type appends its resource filter followed by a '|' separator, and
                // the last '|' is removed after the loop. Requesting ALL and VBO gives the ALL
                // filter, a '|', then the VBO filter.
                StringBuilder filter = new StringBuilder();

                foreach (FileType type in filetypes)
                {
                    switch (type)
                    {
                        case FileType.ALL:
                            filter.Append(Resources.AllFilesFilter);
                            filter.Append("|");
                            break;

                        case FileType.CIR:
                            filter.Append(Resources.CIRFileFilter);
                            filter.Append("|");
                            break;

                        case FileType.DBN:
                            filter.Append(Resources.DBNFileFilter);
                            filter.Append("|");
                            break;

                        case FileType.PDF:
                            filter.Append(Resources.PDFFileFilter);
                            filter.Append("|");
                            break;

                        case FileType.RCF:
                            filter.Append(Resources.RCFFileFilter);
                            filter.Append("|");
                            break;

                        case FileType.TXT:
                            filter.Append(Resources.TXTFileFilter);
                            filter.Append("|");
                            break;

                        case FileType.VBO:
                            filter.Append(Resources.VBOFileFilter);
                            filter.Append("|");
                            break;

                        case FileType.CIR_VBO:
                            filter.Append(Resources.CIR_VBOFileFilter);
                            filter.Append("|");
                            break;
                    }
                }

                //Remove last '|'
                filter.Remove(filter.Length - 1, 1);

                //First create the file dialog
                using (System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog())
                {
                    //Set the filters to the VBOX Files
                    fd.Filter = filter.ToString();
                    fd.Title = Resources.SelectFile;
                    // An empty folder leaves the dialog at its own default directory.
                    if (InitialFolder != String.Empty)
                    {
                        fd.InitialDirectory = InitialFolder;
                    }

                    // If the dialog is cancelled, FileName stays empty and the method raises
                    // CancelledNoFileSelected further down.
                    if (fd.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
                    {
                        FileName = fd.FileName;
                    }
                }
            }

            //Load the selected file
            if (FileName != String.Empty)
            {
                // The extension is upper-cased before matching, so .vbo and .VBO are treated
                // alike. An extension that is not listed raises no event.
                file = new FileInfo(FileName);
                switch (file.Extension.ToUpper())
                {
                    case ".VBO":
                    case ".CIR":
                        // The loader gets the worker, the file and the target parsedData, and its
                        // Load method runs as DoWork on a pool thread. The handlers are attached
                        // before RunWorkerAsync. Only this branch enables cancellation.
                        fileLoader = new BackgroundWorker();
                        vboFiles vbofile = new vboFiles(fileLoader, file, ParsedData);
                        fileLoader.DoWork += vbofile.Load;
                        fileLoader.ProgressChanged += new ProgressChangedEventHandler(fileLoader_ProgressChanged);
                        fileLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(fileLoader_RunWorkerCompleted);
                        fileLoader.WorkerSupportsCancellation = true;
                        fileLoader.WorkerReportsProgress = true;
                        fileLoader.RunWorkerAsync();
                        break;

                    case ".DBN":
                        // DBN files use a separate loader, but progress and completion go through
                        // the same handlers as VBO and CIR.
                        fileLoader = new BackgroundWorker();
                        dbnFiles dbnfile = new dbnFiles(fileLoader, file, ParsedData);
                        fileLoader.DoWork += dbnfile.Load;
                        fileLoader.ProgressChanged += new ProgressChangedEventHandler(fileLoader_ProgressChanged);
                        fileLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(fileLoader_RunWorkerCompleted);
                        fileLoader.WorkerReportsProgress = true;
                        fileLoader.RunWorkerAsync();
                        break;

                    case ".RCF":
                    case ".PDF":
                    case ".TXT":
                        // These types are not parsed here; the listener is told straight away, on
                        // the calling thread, that the file is ready.
                        if (NewMelmevoDataFileLoaded != null)
                        {
                            NewMelmevoDataFileLoaded(this, new FileStatusCompleteEventArgs(file, FileStatus.FileStreamUpdated, String.Empty));
                        }
                        break;
                }
            }
            else
            {
                // Reached when no name was passed and the dialog was cancelled. The file field
                // still holds whatever an earlier call set, or null on the first call.
                if (NewMelmevoDataFileLoaded != null)
                {
                    NewMelmevoDataFileLoaded(this, new FileStatusCompleteEventArgs(file, FileStatus.CancelledNoFileSelected, String.Empty));
                }
            }
        }

        /// <summary>
        /// Passes on the worker's percentage. BackgroundWorker raises ProgressChanged on the
        /// starting thread's synchronization context, such as a UI thread, when there is one.
        /// </summary>
        void fileLoader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (NewMelmevoDataFileProgress != null)
            {
                NewMelmevoDataFileProgress(this, new FileProgressEventArgs(file, e.ProgressPercentage));
            }
        }

        /// <summary>
        /// Cancellation is checked before errors, so a cancelled load reports Aborted and an
        /// exception thrown by the loader reports ErrorLoadingFile. On success, the name and
        /// directory are stored in FileDetails before DataStoresUpdated is raised, so listeners can
        /// already read them.
        /// </summary>
        void fileLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (NewMelmevoDataFileLoaded != null)
            {
                if (e.Cancelled || e.Error != null)
                {
                    if (e.Cancelled)
                    {
                        NewMelmevoDataFileLoaded(this, new FileStatusCompleteEventArgs(file, FileStatus.Aborted, String.Empty));
                    }
                    else
                    {
                        NewMelmevoDataFileLoaded(this, new FileStatusCompleteEventArgs(file, FileStatus.ErrorLoadingFile, String.Empty));
                    }
                }
                else
                {
                    ParsedData.FileDetails.Filename = file.Name;
                    ParsedData.FileDetails.Directory = file.Directory.FullName;
                    NewMelmevoDataFileLoaded(this, new FileStatusCompleteEventArgs(file, FileStatus.DataStoresUpdated, String.Empty));
                }
            }
        }

        /// <summary>
        /// A section read that is cancelled or fails ends with no event. A successful read must
        /// leave a List&lt;String&gt; in e.Result for the cast to work.
        /// </summary>
        void fileSectionReader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                return;
            }
            else
            {
                if (NewMelmevoDataFileSectionLoaded != null)
                {
                    NewMelmevoDataFileSectionLoaded(this, new FileSectionCompleteEventArgs(file, FileStatus.DataStoresUpdated, (List<String>)e.Result));
                }
            }
        }

        /// <summary>
        /// VBO, CIR and DBN sections are all read through vboFiles.ReadFileSection, which receives
        /// SectionHeader as e.Argument. Completion goes to the section handler, not the full-load
        /// handler. Any other extension does nothing.
        /// </summary>
        internal void LoadNewMelmevoDataFileSection(String FileName, String SectionHeader)
        {
            file = new FileInfo(FileName);
            switch (file.Extension.ToUpper())
            {
                case ".VBO":
                case ".CIR":
                case ".DBN":
                    fileLoader = new BackgroundWorker();
                    vboFiles vbofile = new vboFiles(fileLoader, file);
                    fileLoader.DoWork += vbofile.ReadFileSection;
                    fileLoader.ProgressChanged += new ProgressChangedEventHandler(fileLoader_ProgressChanged);
                    fileLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(fileSectionReader_RunWorkerCompleted);
                    fileLoader.WorkerReportsProgress = true;
                    fileLoader.RunWorkerAsync(SectionHeader);
                    break;
            }
        }

        /// <summary>
        /// Looks for a run of equal, nonzero time steps among rows with at least four satellites
        /// and stores the reciprocal as the rate in Hz. It scans only when UTCTimeLoad is set and
        /// UTCTime has one entry per line.
        /// </summary>
        internal static void CalculateLogRate(parsedData ParsedData)
        {
            Int32 logRateCount = 0;
            Byte Satellites = 0;
            Double logRate = 0.0;
            Double timeDifference = 0.0;


            if (ParsedData.UTCTimeLoad)
            {
                if ((ParsedData.FileDetails.LineCount > 0) && (ParsedData.UTCTime != null) && (ParsedData.UTCTime.Count == ParsedData.FileDetails.LineCount))
                {
                    Double previousTime = (Double)ParsedData.UTCTime[0];
                    for (int Index = 1; Index < ParsedData.FileDetails.LineCount; Index++)
                    {
                        // If there is not one satellite count per line, every row is treated as
                        // having 5 satellites, so no row is skipped.
                        if (ParsedData.Satellites.Count == ParsedData.FileDetails.LineCount)
                        {
                            Satellites = (Byte)ParsedData.Satellites[Index];
                        }
                        else
                        {
                            Satellites = 5;
                        }

                        // Rows with fewer than four satellites are skipped without moving
                        // previousTime, so the next counted step spans the gap.
                        if (Satellites >= 4)
                        {
                            timeDifference = (Double)ParsedData.UTCTime[Index] - previousTime;
                            previousTime = (Double)ParsedData.UTCTime[Index];

                            // The first step is always compared with a logRate of 0.0, which
                            // resets the count. With 0.1 s steps the count reaches 20 at the 21st
                            // step, which gives 1 / 0.1 = 10 Hz.
                            if ((timeDifference != 0) && (MathsFunctions.Compare(timeDifference, logRate) == ValueIs.EqualTo))
                            {
                                logRateCount++;
                            }
                            else
                            {
                                logRateCount = 0;
                            }
                            logRate = timeDifference;
                        }

                        //Once enough equal time steps have been seen, use them as the log rate
                        if (logRateCount > 19)
                        {
                            ParsedData.FileDetails.LogRateHz = 1 / logRate;
                            break;
                        }
                    }
                }

                // If LogRateHz is still 0, the user is asked for the rate. Cancelling that dialog
                // leaves it at 0.
                if (ParsedData.FileDetails.LogRateHz == 0)
                {
                    LogRateQuery queryForm = new LogRateQuery();
                    if (queryForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ParsedData.FileDetails.LogRateHz = queryForm.LogRate;
                    }
                }

                //If the file is generated by modulo math sometimes the log rate may have a value such as 9.999998.
                ParsedData.FileDetails.LogRateHz = Math.Round(ParsedData.FileDetails.LogRateHz, 2);
            }
            else
            {
                // Without UTC time no rate is derived, and 0 is stored.
                ParsedData.FileDetails.LogRateHz = 0;
            }
        }

        /// <summary>
        /// The NewFileStream
        /// </summary>
        public FileStream NewFileStream
        {
            get { return newFileStream; }
            set { newFileStream = value; }
        }
    }
}
