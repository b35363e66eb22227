/*
 * Loads a split file on a background worker and reports the outcome through one completion event.
 * A given file name is used directly; otherwise an open-file dialog is shown with a filter built
 * from the requested file types. The parsing runs in splFiles.Load, and the completion handler
 * turns the worker's result, cancellation or error into a SplitFileStatusCompleteEventArgs. The
 * file and worker fields are shared between the load call and the handler, and FileRoutines
 * creates a new instance for each load.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using Melmevo.DataTypes;

namespace Melmevo.FileRoutines
{
    public partial class LoadSplitFile
    {
        /// <summary>
        /// Explicit add and remove accessors keep the handlers in this private delegate, which the
        /// class invokes directly after a null check.
        /// </summary>
        private EventHandler<SplitFileStatusCompleteEventArgs> newSplitFileLoaded;
        internal event EventHandler<SplitFileStatusCompleteEventArgs> NewSplitFileLoaded
        {
            add { newSplitFileLoaded += value; }
            remove { newSplitFileLoaded -= value; }
        }

        private BackgroundWorker fileLoader;
        private FileInfo file;

        internal void LoadNewSplitFile(string FileName, string InitialDir, params FileType[] filetypes)
        {
            file = null;

            if (FileName != string.Empty)
                file = new FileInfo(FileName);
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Each requested type adds its filter and a trailing '|'; types other than ALL,
                // SPL, DSF and VBO add nothing. For SPL and DSF the text becomes the SPL filter,
                // '|', the DSF filter and '|', and the last '|' is removed below.
                foreach (FileType ft in filetypes)
                {
                    switch (ft)
                    {
                        case FileType.ALL:
                            sb.Append(Resources.AllSplitFiles);
                            sb.Append("|");
                            break;
                        case FileType.SPL:
                            sb.Append(Resources.SPLFileFilter);
                            sb.Append("|");
                            break;
                        case FileType.DSF:
                            sb.Append(Resources.DSFFileFilter);
                            sb.Append("|");
                            break;
                        case FileType.VBO:
                            sb.Append(Resources.VBOFileFilter);
                            sb.Append("|");
                            break;
                    }
                }

                sb.Remove(sb.Length - 1, 1);

                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Filter = sb.ToString();
                    openFileDialog.Title = Resources.SelectSplitFile;
                    if (InitialDir != string.Empty)
                        openFileDialog.InitialDirectory = InitialDir;

                    // On cancel the event reports CancelledNoFileSelected with a null file and
                    // null splits, and because file stays null no worker is started.
                    if (openFileDialog.ShowDialog().Equals(DialogResult.OK))
                        file = new FileInfo(openFileDialog.FileName);
                    else if (newSplitFileLoaded != null)
                        newSplitFileLoaded(this, new SplitFileStatusCompleteEventArgs(file, FileStatus.CancelledNoFileSelected, null, string.Empty));
                }
            }

            if (file != null)
            {
                // splFiles gets the worker and the file, then runs on the worker thread through
                // DoWork; the completed handler reads its e.Result as splFiles.ResultInfo.
                fileLoader = new BackgroundWorker();
                splFiles f = new splFiles(fileLoader, file);
                fileLoader.DoWork += f.Load;
                fileLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(fileLoader_RunWorkerCompleted);
                fileLoader.RunWorkerAsync();
            }
        }

        private void fileLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled or failed load raises the event with null splits, passing the error
            // message when the load failed.
            if (e.Cancelled || e.Error != null)
            {
                if (newSplitFileLoaded != null)
                    newSplitFileLoaded(this, new SplitFileStatusCompleteEventArgs(file, e.Error != null ? FileStatus.ErrorLoadingFile : FileStatus.Aborted, null, e.Error != null ? e.Error.Message : string.Empty));
            }
            else
            {
                // On success both the status and the splits come from the ResultInfo that
                // splFiles.Load stored in e.Result, and the message is empty.
                if (newSplitFileLoaded != null)
                    newSplitFileLoaded(this, new SplitFileStatusCompleteEventArgs(file, ((splFiles.ResultInfo)e.Result).Status, ((splFiles.ResultInfo)e.Result).Splits, string.Empty));
            }
        }
    }
}
