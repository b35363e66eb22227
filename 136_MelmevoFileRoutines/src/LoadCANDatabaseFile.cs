/*
 * Lets the caller choose a CAN database file and loads it on a BackgroundWorker. The file comes
 * either straight from a given name or from an open-file dialog filtered to the requested file
 * types. The upper-cased extension picks the loader whose Load method becomes the worker's DoWork
 * handler, and .C files go to the CanTran parser. The worker's progress and completion are
 * forwarded as NewCANSignalFileProgress and NewCANSignalFileLoaded events. A cancelled dialog, a
 * wrong extension or an unknown loader also ends in NewCANSignalFileLoaded with a cancelled
 * status.
 */
namespace Melmevo.FileRoutines
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows.Forms;
    using Melmevo.DataTypes.CAN;

    internal class LoadCANDatabaseFile
    {
        /// <summary>
        /// Reports the outcome of a request: a cancelled status, an error status with its message,
        /// or DataStoresUpdated with the loaded list.
        /// </summary>
        internal event EventHandler<CANSignalFileStatusCompleteEventArgs> NewCANSignalFileLoaded;

        internal event EventHandler<FileProgressEventArgs> NewCANSignalFileProgress;

        #region Members       
        /// <summary>
        /// A new worker is created for each load. The file field is read by the progress and
        /// completion handlers, which pass it on in their event arguments.
        /// </summary>
        private BackgroundWorker fileLoader;
        private FileInfo file;
        #endregion

        #region Public Methods
        /// <summary>
        /// A non-empty filename with an empty InitialDir loads directly. Any other combination
        /// opens the dialog with the name and, if given, the folder preset.
        /// </summary>
        internal void LoadNewCANDatabaseFile(string filename, string InitialDir, params CANFileTypes[] filetypes)
        {
            StringBuilder extensions = new StringBuilder();
            // Each type appends its filter text followed by '|'. ALL appends the combined entry
            // and then every single-type entry.
            foreach (CANFileTypes filetype in filetypes)
            {
                switch (filetype)
                {
                    case CANFileTypes.ALL:
                        extensions.Append(Resources.AllCanFilesFilter);
                        extensions.Append("|");
                        extensions.Append(Resources.DBCFileFilter);
                        extensions.Append("|");
                        extensions.Append(Resources.REFFileFilter);
                        extensions.Append("|");
                        extensions.Append(Resources.VCIFileFilter);
                        extensions.Append("|");
                        extensions.Append(Resources.CANTranFileFilter);
                        extensions.Append("|");
                        break;
                    case CANFileTypes.CANTRAN:
                        extensions.Append(Resources.CANTranFileFilter);
                        extensions.Append("|");
                        break;
                    case CANFileTypes.DBC:
                        extensions.Append(Resources.DBCFileFilter);
                        extensions.Append("|");
                        break;
                    case CANFileTypes.REF:
                        extensions.Append(Resources.REFFileFilter);
                        extensions.Append("|");
                        break;
                    case CANFileTypes.VCI:
                        extensions.Append(Resources.VCIFileFilter);
                        extensions.Append("|");
                        break;
                    default:
                        break;
                }
            }
            // Drops the trailing '|'. At least one file type must be passed, because with none the
            // builder is empty and Remove throws.
            extensions.Remove(extensions.Length - 1, 1);
            OpenFileDialog dlgOpenFile;
            //If the filename is supplied and an optional folder isn't used then just use the supplied parameter to load the file.
            if (filename != string.Empty && InitialDir == string.Empty)
            {
                // The direct path skips the filter-based extension check. getWorking alone
                // decides, and it reports an unsupported extension as cancelled.
                file = new FileInfo(filename);
                getWorking(file.Extension.ToUpperInvariant());
            }
            else
            {
                using (dlgOpenFile = new OpenFileDialog())
                {
                    dlgOpenFile.Filter = extensions.ToString();
                    dlgOpenFile.Title = Resources.SelectCANDatabaseFile;
                    dlgOpenFile.FileName = filename;
                    if (InitialDir != string.Empty)
                    {
                        dlgOpenFile.InitialDirectory = InitialDir;
                    }
                    if (dlgOpenFile.ShowDialog().Equals(DialogResult.OK))
                    {
                        file = new FileInfo(dlgOpenFile.FileName); //Set the file object.
                        // Splitting the filter on '|' yields both descriptions and patterns. Only
                        // entries starting with "*." are compared, after dropping the '*', so
                        // "*.dbc" accepts ".DBC" in any case.
                        string[] extList = extensions.ToString().Split('|');
                        bool isValidexten = false;
                        foreach (string ext in extList)
                        {
                            if (ext.StartsWith("*.") && file.Extension.ToUpperInvariant() == ext.Substring(1).ToUpperInvariant())
                            {
                                isValidexten = true;
                                break;
                            }
                        }
                        if (isValidexten)
                        {
                            getWorking(file.Extension.ToUpperInvariant());
                        }
                        else
                        {
                            if (NewCANSignalFileLoaded != null)
                            {
                                NewCANSignalFileLoaded(this, new CANSignalFileStatusCompleteEventArgs(file, FileStatus.CancelledInvalidFileTypeSelected, null, string.Empty));
                            }
                        }
                    }
                    else
                    {
                        if (NewCANSignalFileLoaded != null)
                        {
                            NewCANSignalFileLoaded(this, new CANSignalFileStatusCompleteEventArgs(file, FileStatus.CancelledNoFileSelected, null, string.Empty));
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Matches the already upper-cased extension. Each case wires a new loader's Load to
        /// DoWork, and an unmatched extension leaves fileLoader null.
        /// </summary>
        private void getWorking(string dataBaseType)
        {
            // Cleared first so that an extension matching no case is detected below, even after an
            // earlier load.
            fileLoader = null;
            switch (dataBaseType)
            {
                case ".DBC":
                    fileLoader = new BackgroundWorker();
                    dbcFiles loader = new dbcFiles(fileLoader, file);
                    fileLoader.DoWork += new DoWorkEventHandler(loader.Load);
                    break;
                case ".REF":
                    fileLoader = new BackgroundWorker();
                    fileLoader.DoWork += new DoWorkEventHandler(new refFiles(fileLoader, file).Load);
                    break;
                case ".VCI":
                    fileLoader = new BackgroundWorker();
                    fileLoader.DoWork += new DoWorkEventHandler(new vciFiles(fileLoader, file).Load);
                    break;
                case ".C":
                    fileLoader = new BackgroundWorker();
                    fileLoader.DoWork += new DoWorkEventHandler(new CANTranFiles(fileLoader, file).Load);
                    break;
            }
            if (fileLoader != null)
            {
                fileLoader.ProgressChanged += new ProgressChangedEventHandler(fileLoader_ProgressChanged);
                fileLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(fileLoader_RunWorkerCompleted);
                // Set before RunWorkerAsync, because a loader's ReportProgress call throws unless
                // WorkerReportsProgress is true.
                fileLoader.WorkerReportsProgress = true;
                fileLoader.WorkerSupportsCancellation = true;
                // When started from the UI thread, the worker raises ProgressChanged and
                // RunWorkerCompleted back on that thread, so the forwarded events reach
                // subscribers there.
                fileLoader.RunWorkerAsync();
            }
            else
            {
                if (NewCANSignalFileLoaded != null)
                {
                    // An unsupported extension gets the same status as an empty selection, but
                    // with the cancelled-by-user message.
                    NewCANSignalFileLoaded(this, new CANSignalFileStatusCompleteEventArgs(file, FileStatus.CancelledNoFileSelected, null, Resources.OperationCancelledByUser));
                }
            }
        }

        private void fileLoader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (NewCANSignalFileProgress != null)
            {
                // Pairs the worker's percentage with the file, so listeners know which file the
                // progress belongs to.
                NewCANSignalFileProgress(this, new FileProgressEventArgs(file, e.ProgressPercentage));
            }
        }

        private void fileLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                FileStatus status = FileStatus.Aborted;
                string message = null;
                if (e.Cancelled)
                {
                    status = FileStatus.Aborted;
                    message = Resources.OperationCancelledByUser;
                }
                // Checked after Cancelled, so an error takes precedence for both status and
                // message.
                if (e.Error != null)
                {
                    status = FileStatus.ErrorLoadingFile;
                    message = e.Error.Message;
                }
                if (NewCANSignalFileLoaded != null)
                {
                    NewCANSignalFileLoaded(this, new CANSignalFileStatusCompleteEventArgs(file, status, null, message));
                }
            }
            else
            {
                if (NewCANSignalFileLoaded != null)
                {
                    // e.Result is read only on success, because reading it after an error or
                    // cancellation throws. The cast needs the loader to have stored a
                    // List<FullCAN>, as CANTranFiles.Load does.
                    NewCANSignalFileLoaded(this, new CANSignalFileStatusCompleteEventArgs(file, FileStatus.DataStoresUpdated, (List<FullCAN>)e.Result, string.Empty));
                }
            }
        }
    }
}
