/*
 * Compresses a folder into a zip, or extracts a zip into a folder, on a BackgroundWorker while
 * this small form shows a progress bar and a cancel button; tar and its compressed variants are
 * handed to the Tar class, which runs synchronously. Each public entry point calls Initialize,
 * which stores the options in fields, builds the form and sends the work to ZipFiles or
 * UnZipFiles. Those two check the input and any existing output on the calling thread, show the
 * form, then start the worker with a zipArguements bundle. The workers report whole percentages to
 * the progress bar, and the completion handlers close the form, may show a message or remove
 * partial output, then raise ZipActionCompleted. The `created` field is shared by the setup,
 * worker and completion steps so that a cancelled run can find what it wrote.
 */
#region 'Using' Directives

using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Melmevo.Compression.Properties;

#endregion 'Using' Directives

#region Namespace Declarations

namespace Melmevo.Compression
{
    /// <summary>
    /// Compression utility class based around zipLib library.
    /// </summary>
    public class ZipFolderUtil : System.Windows.Forms.Form
    {
        #region Private Variables

        /// <summary>
        /// A new worker is created for every zip or unzip run, and cancelButton_Click cancels
        /// whichever one is current, so the button only works once a run has started.
        /// </summary>
        private BackgroundWorker bw;
        /// <summary>
        /// Holds the zip being written, or the folder taken from the first entry's directory when
        /// unzipping; on cancel OnFilesZipped deletes it as a file and OnFilesUnZipped deletes it
        /// as a directory tree. UnZipTheFiles rewrites it from the worker thread.
        /// </summary>
        private string created;
        /// <summary>
        /// Empty means every entry is extracted; otherwise only an entry whose Name matches this
        /// string exactly is written. Once set by ZipExtractFile it stays on the instance.
        /// </summary>
        private string fileToExtract = string.Empty;
        private Button cancelButton;
        private ProgressBar progressBar1;
        /// <summary>
        /// Set by Initialize before any work starts; the completion handlers compare it with
        /// ShowMessage only, so no other value makes them show a message box.
        /// </summary>
        private OnZipComplete ShowMessageWhenDone;
        private OnZipOutputExists ZipOutputExists;
        private zipAction ZipAction;
        /// <summary>
        /// These hold the caller's paths as given, stored before Initialize appends any trailing
        /// backslash, and are handed back unchanged in ZipEventArgs.
        /// </summary>
        private string inputFile;
        private string outputFile;

        #endregion Private Variables

        /// <summary>
        /// Runs on the calling thread. Each early return happens before the form is shown or the
        /// worker starts, so no ZipActionCompleted event is raised for it.
        /// </summary>
        private void ZipFiles(string inputFolderPath, string OutputPathAndFile, string password)
        {
            // Check that input directory exists
            if (!Directory.Exists(inputFolderPath))
            {
                MessageBox.Show(Resources.InputDirectoryNotExist, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            
            // Check output file - deletes the file if OnZipFileExists.Overwrite is selected
            if (File.Exists(OutputPathAndFile))
            {
                // Only the three listed options are handled; for any other value the existing file
                // is left in place, and File.Create in ZipTheFiles later truncates it.
                switch (ZipOutputExists)
                {
                    case OnZipOutputExists.Overwrite:
                        File.Delete(OutputPathAndFile);
                        break;
                    case OnZipOutputExists.PromptToOverwrite:
                        DialogResult result = MessageBox.Show(Resources.FileAlreadyExistsOverwrite, string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if (result == DialogResult.No)
                        {
                            return;
                        }
                        else if (result == DialogResult.Yes)
                        {
                            File.Delete(OutputPathAndFile);
                        }
                        break;
                    case OnZipOutputExists.Exit:
                        MessageBox.Show(Resources.ZipFileExistsNoOverwrite, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                }
            }
            
            // Show is non-modal and returns at once, so the form is visible and the worker can
            // update the bar while the caller goes on.
            Text = Resources.Compressing;
            Show();

            // Recorded so that a cancelled run can delete the half-written archive in
            // OnFilesZipped.
            created = OutputPathAndFile;

            bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(ZipTheFiles);
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.ProgressChanged += new ProgressChangedEventHandler(OnProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnFilesZipped);
            // The delete flag is false because compression never removes its input; the worker
            // reads everything it needs from this argument.
            bw.RunWorkerAsync(new zipArguements(inputFolderPath, OutputPathAndFile, password,false));
        }

        /// <summary>
        /// Runs on the worker thread. It builds the full file list first, then works out how many
        /// leading characters to strip from each path to form the entry names.
        /// </summary>
        private void ZipTheFiles(object sender, DoWorkEventArgs e)
        {
            ArrayList fileList = GenerateFileList(((zipArguements)e.Argument).input);
            int parent;
            if (ZipAction == zipAction.CompressAll)
            {
                // For CompressAll only the parent's length is stripped, so the folder's own name
                // stays in entry names: input C:\data\proj has parent C:\data (7 chars), and
                // C:\data\proj\a.txt becomes \proj\a.txt.
                parent = Directory.GetParent(((zipArguements)e.Argument).input).ToString().Length;
            }
            else
            {
                // Initialize has appended a backslash in this mode, so input C:\data\proj\ (13
                // chars) turns C:\data\proj\a.txt into just a.txt.
                parent = ((zipArguements)e.Argument).input.ToString().Length;
            }
            FileStream readStream;
            byte[] bytes;
            string path = ((zipArguements)e.Argument).output;
            // The using block closes the stream even when the loop returns on cancel, which leaves
            // a partial archive on disk for the completion handler to deal with.
            using (ZipOutputStream s = new ZipOutputStream(File.Create(path)))
            {
                // A null or empty password leaves the archive unencrypted.
                if (((zipArguements)e.Argument).password != null && ((zipArguements)e.Argument).password != string.Empty)
                {
                    s.Password = ((zipArguements)e.Argument).password;
                }
                // Level 9 is the strongest deflate setting the library accepts.
                s.SetLevel(9);
                ZipEntry entry;
                double count = fileList.Count;
                double step = 0;
                double val;
                int progress = 0;
                int oldProgress = 0;
                foreach (string filePath in fileList)
                {
                    // Cancellation is only checked between entries, so a file already being
                    // written is finished first.
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // An empty-folder marker ending in / becomes a directory entry; the check
                    // below then writes no data for it.
                    entry = new ZipEntry(filePath.Remove(0, parent));
                    s.PutNextEntry(entry);
                    if (!filePath.EndsWith("/"))
                    {
                        // Each file is read into one buffer sized to its whole length and written
                        // in a single call.
                        using (readStream = File.OpenRead(filePath))
                        {
                            bytes = new byte[readStream.Length];
                            readStream.Read(bytes, 0, bytes.Length);
                            s.Write(bytes, 0, bytes.Length);
                        }
                    }
                    // Progress is sent only when the whole-number percent rises. With 200 files
                    // each step is 0.5, so the first file gives 0 and reports nothing and the
                    // second reports 1; with 3 files the reports are 33, 66 and 100.
                    step = step + 1;
                    val = (step / count) * 100;
                    progress = (int)val;
                    if (progress > oldProgress)
                    {
                        oldProgress = progress;
                        bw.ReportProgress(progress);
                    }
                } //foreach
                // Finish writes the zip's central directory, without which the archive cannot be
                // read back.
                s.Finish();
                s.Close();
            }//using
        }

        /// <summary>
        /// Runs when the worker ends. The form is closed first so that any message box appears on
        /// its own.
        /// </summary>
        private void OnFilesZipped(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();  //dialog figure created in the init method

            // Cancellation takes precedence over an error; an error only changes the status and
            // shows no message.
            zipActionStatus status = zipActionStatus.Ok;
            if (e.Cancelled)
            {
                status = zipActionStatus.Aborted;
            }
            else if(e.Error != null)
            {
                status = zipActionStatus.Error;
            }

            // Both the message and the removal of the partial zip sit inside this branch, so they
            // happen only when ShowMessage was chosen.
            if (ShowMessageWhenDone == OnZipComplete.ShowMessage)
            {
                if (!e.Cancelled && e.Error == null)
                {
                    MessageBox.Show(Resources.ZippedOK, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else if (e.Cancelled)
                {
                    MessageBox.Show(Resources.OperationCancelled, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // Delete the partially built file
                    if(File.Exists(created))
                        File.Delete(created);
                }
            }

            if (ZipActionCompleted != null)
            {
                ZipActionCompleted(this, new ZipEventArgs(ZipAction, status, inputFile, outputFile));
            }
        }

        /// <summary>
        /// Walks the tree depth first: the files of a directory come first, then each
        /// subdirectory's list in turn. A directory with neither files nor subdirectories is added
        /// as a path ending in / so it can be recreated; one that holds only subdirectories adds
        /// nothing of its own.
        /// </summary>
        private ArrayList GenerateFileList(string Dir)
        {
            ArrayList fileList = new ArrayList();
            bool Empty = true;

            foreach (string file in Directory.GetFiles(Dir)) // add the files in the directory
            {
                fileList.Add(file);
                Empty = false;
            }

            if (Empty)
            {
                if (Directory.GetDirectories(Dir).Length == 0) // if empty directory, add
                //directory to zip so that it is recreated on unzip
                {
                    fileList.Add(Dir + "/");
                }
            }

            foreach (string dirs in Directory.GetDirectories(Dir)) // recursive
            {
                foreach (object obj in GenerateFileList(dirs))
                {
                    fileList.Add(obj);
                }
            }

            return fileList;  //return file list details
        }

        /// <summary>
        /// Runs on the calling thread. It opens the archive once just to read the first entry and
        /// derive `created`, then checks that path against the overwrite option before starting the
        /// worker.
        /// </summary>
        private void UnZipFiles(string zipPathAndFile, string outputFolder, string password,bool deleteZipFile)
        {
            if (!File.Exists(zipPathAndFile))
            {
                MessageBox.Show(Resources.InputFileNotExist, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            
            created = string.Empty;

            //  Assigns the folder created after decompression
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipPathAndFile)))
            {
                if (password != null && password != string.Empty)
                {
                    s.Password = password;
                }
                ZipEntry entry;
                if ((entry = s.GetNextEntry()) != null)
                {
                    // For a first entry named proj/a.txt, GetDirectoryName gives proj, so created
                    // becomes the output folder, a backslash, then proj.
                    created = outputFolder + @"\" + Path.GetDirectoryName(entry.Name);
                }
            }

            // An archive with no entries ends here quietly: no form, no worker and no completion
            // event.
            if (created == string.Empty)
            {
                return;
            }

            // Check output file - deletes the file if OnZipFileExists.Overwrite is selected
            if (File.Exists(created)) // Changed to directory when Extracting exisits of directory - This means that the overwrite does not work for directories
            {
                // Uses the same three-way choice as ZipFiles, but applies it to the path derived
                // from the first entry.
                switch (ZipOutputExists)
                {
                    case OnZipOutputExists.Overwrite:
                        File.Delete(created);
                        break;
                    case OnZipOutputExists.PromptToOverwrite:
                        DialogResult result = MessageBox.Show(Resources.FileAlreadyExistsOverwrite, string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if (result == DialogResult.No)
                        {
                            return;
                        }
                        else if (result == DialogResult.Yes)
                        {
                            File.Delete(created);
                        }
                        break;
                    case OnZipOutputExists.Exit:
                        MessageBox.Show(Resources.UnZipFileExistsNoOverwrite, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                }
            }
            Text = Resources.Decompressing;
            Show();
            // Same worker setup as ZipFiles, wired to UnZipTheFiles and OnFilesUnZipped;
            // deleteZipFile reaches the worker as the deleteFile field.
            bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(UnZipTheFiles);
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.ProgressChanged += new ProgressChangedEventHandler(OnProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnFilesUnZipped);
            bw.RunWorkerAsync(new zipArguements(zipPathAndFile, outputFolder, password,deleteZipFile));
        }

        /// <summary>
        /// Makes two passes because ZipInputStream only reads forward: the first counts the entries
        /// so percentages can be computed, and the second extracts them.
        /// </summary>
        private void UnZipTheFiles(object sender, DoWorkEventArgs e)
        {

            // Get the number of Entries to loop through.
            double zipEntries = 0;
            double zipStep = 0;
            double zipProgress = 0;
            int progress = 0;
            int oldProgress = 0;

            using (ZipInputStream zipFile = new ZipInputStream(File.OpenRead(((zipArguements)e.Argument).input)))
            {
                if (((zipArguements)e.Argument).password != null && ((zipArguements)e.Argument).password != string.Empty)
                {
                    zipFile.Password = ((zipArguements)e.Argument).password;
                }
                ZipEntry zipEntry;
                while ((zipEntry = zipFile.GetNextEntry()) != null)
                {
                    if (zipEntries == 0)
                    {
                        // The first entry sets created again on the worker thread, in the same way
                        // UnZipFiles did.
                        created = ((zipArguements)e.Argument).output + @"\" + Path.GetDirectoryName(zipEntry.Name);
                    }
                    zipEntries++;
                }
            } //using
            // A second stream starts again from the beginning, since the counting pass has already
            // used up the first one.
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(((zipArguements)e.Argument).input)))
            {
                if (((zipArguements)e.Argument).password != null && ((zipArguements)e.Argument).password != string.Empty)
                {
                    s.Password = ((zipArguements)e.Argument).password;
                }
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    string outputFolder = ((zipArguements)e.Argument).output;
                    string fileName = Path.GetFileName(theEntry.Name);

                    if (outputFolder != @"")
                    {
                        // CreateDirectory does nothing if the folder already exists, so running it
                        // for every entry is harmless.
                        Directory.CreateDirectory(outputFolder);
                    }
                    // Entries with no file name, such as folder entries ending in /, are skipped,
                    // as is any entry whose name contains .ini anywhere, for example notes.ini.bak
                    // or x.initial.
                    if (fileName != string.Empty && theEntry.Name.IndexOf(".ini") < 0)
                    {
                        if (fileToExtract == string.Empty || fileToExtract == theEntry.Name)
                        {
                            // Joins the output folder and the entry name, then removes a space
                            // that directly follows a backslash, so out\ docs\a.txt becomes
                            // out\docs\a.txt.
                            string fullPath = outputFolder + "\\" + theEntry.Name;
                            fullPath = fullPath.Replace("\\ ", "\\");
                            // Entries whose resolved path falls outside the output folder are
                            // skipped without notice, but they are still counted for progress
                            // below.
                            if (IsInsideFolder(outputFolder, fullPath))
                            {
                                string fullDirPath = Path.GetDirectoryName(fullPath);
                                if (!Directory.Exists(fullDirPath)) Directory.CreateDirectory(fullDirPath);
                                // File.Create replaces any existing file. Data is copied in
                                // 2048-byte chunks until Read returns 0, which marks the end of
                                // the current entry's data.
                                using (FileStream streamWriter = File.Create(fullPath))
                                {
                                    int size = 2048;
                                    byte[] data = new byte[size];
                                    while (true)
                                    {
                                        size = s.Read(data, 0, data.Length);
                                        if (size > 0)
                                        {
                                            streamWriter.Write(data, 0, size);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    } //while
                                    streamWriter.Close();
                                } //using
                            }
                        }//if fileToExtract == string.Empty || fileToExtract == theEntry.Name
                    }//if(file....

                    // Every entry advances the count, including skipped ones, so the bar reaches
                    // 100 when the last entry has been read.
                    zipStep = zipStep + 1;
                    zipProgress = (zipStep / zipEntries) * 100;
                    progress = (int)zipProgress;
                    if (progress > oldProgress)
                    {
                        oldProgress = progress;
                        bw.ReportProgress(progress);
                    }
                } //while
                s.Close();
                // The stream is closed before the delete so the file handle is released. A cancel
                // returns earlier, so the input is kept whenever the run was cancelled.
                if (((zipArguements)e.Argument).deleteFile)
                {
                    File.Delete(((zipArguements)e.Argument).input);
                }
            } //using
        }

        /// <summary>
        /// Turns the folder into an absolute root ending in a separator, so C:\out does not match
        /// C:\outer\x. An empty folder means the current directory, and the comparison ignores
        /// case. For example, C:\out\..\x.txt resolves to C:\x.txt and returns false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Mirrors OnFilesZipped. On cancel with ShowMessage, it removes the directory recorded in
        /// created along with everything under it.
        /// </summary>
        private void OnFilesUnZipped(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
            zipActionStatus status = zipActionStatus.Ok;
            if (e.Cancelled)
            {
                status = zipActionStatus.Aborted;
            }
            else if (e.Error != null)
            {
                status = zipActionStatus.Error;
            }
            
            if (ShowMessageWhenDone == OnZipComplete.ShowMessage)
            {
                if (!e.Cancelled && e.Error == null)
                {
                    MessageBox.Show(Resources.UnZippedOK, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else if (e.Cancelled)
                {
                    MessageBox.Show(Resources.OperationCancelled, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // Delete the Extracted folder - if already exists
                    if (created != string.Empty && Directory.Exists(created))
                        Directory.Delete(created,true);
                }
            }

            if (ZipActionCompleted != null)
            {
                ZipActionCompleted(this, new ZipEventArgs(ZipAction, status, inputFile, outputFile));
            }
        }

        #region Public Methods

        /// <summary>
        /// Event is raised upon the completion of compression and decompression actions.
        /// </summary>
        public event System.EventHandler<ZipEventArgs> ZipActionCompleted;

        /// <summary>
        /// Compresses files and/or folders and sub-directories into a specified output directory.
        /// </summary>
        /// <param name="action">What should be zipped</param>
        /// <param name="input">Files to compress</param>
        /// <param name="output">Zip destination file</param>
        /// <param name="password">Password</param>
        /// <param name="ZipOutputExists">Controls behaviour if output file already exists</param>
        /// <param name="WhenDone">Zip complete message</param>
        public void ZipCompress(zipAction action, string input, string output, string password, OnZipOutputExists ZipOutputExists, OnZipComplete WhenDone)
        {
            // All the work starts inside Initialize; this only passes the arguments through.
            Initialize(action, input, output, password, ZipOutputExists, WhenDone);
        }

        /// <summary>
        /// Decompresses a zip file into a specified output directory.
        /// </summary>
        /// <param name="input">Zip file input</param>
        /// <param name="output">Destination</param>
        /// <param name="password">Password</param>
        /// <param name="ZipOutputExists">Controls behaviour if output file already exists</param>
        /// <param name="WhenDone">Zip complete message</param>
        public void ZipDeCompress(string input, string output, string password, OnZipOutputExists ZipOutputExists, OnZipComplete WhenDone)
        {
            // Uses zipAction.Decopmress as named; fileToExtract keeps whatever value it already
            // has.
            Initialize(zipAction.Decopmress, input, output, password, ZipOutputExists, WhenDone);
        }

        /// <summary>
        ///  Decompresses zip file's contents into a specified output directory.
        /// </summary>
        /// <param name="zipFile">Zip File to extract from</param>
        /// <param name="fileToExtract">File to be extracted</param>
        /// <param name="output">Destination</param>
        /// <param name="password">Password</param>
        /// <param name="ZipOutputExists">Controls behaviour if output file already exists</param>
        /// <param name="WhenDone">Zip complete message</param>
        public void ZipExtractFile(string zipFile, string fileToExtract, string output, string password, OnZipOutputExists ZipOutputExists, OnZipComplete WhenDone)
        {
            // Must be set before Initialize starts the worker, and must match the full entry name,
            // including its folder part, such as proj/a.txt.
            this.fileToExtract = fileToExtract;
            Initialize(zipAction.Decopmress, zipFile, output, password, ZipOutputExists, WhenDone);
        }

        /// <summary>
        /// Initialises the class and sets required defaults.
        /// </summary>
        /// <param name="action">The current action to be done</param>
        /// <param name="input">Input path</param>
        /// <param name="output">Output path</param>
        /// <param name="password">Password</param>
        /// <param name="WhenDone">When completed show message</param>
        private void Initialize(zipAction action, string input, string output, string password, OnZipOutputExists ZipOutputExists, OnZipComplete WhenDone)
        {
            // Options are stored before InitializeComponent and the dispatch below, because
            // ZipFiles and UnZipFiles read them straight away. Each call builds the form's
            // controls again.
            this.ShowMessageWhenDone = WhenDone;
            this.ZipOutputExists = ZipOutputExists;
            this.ZipAction = action;
            InitializeComponent();
            this.TopMost = true;
            this.inputFile = input;
            this.outputFile = output;

            switch (action)
            {
                // CompressAll falls through into the next case. Its only difference is that no
                // backslash is appended, which is what keeps the folder's own name in the entry
                // names inside ZipTheFiles.
                case zipAction.CompressAll:

                case zipAction.CompressFilesAndSubDirectories:
                    if (action != zipAction.CompressAll && !input.EndsWith(@"\"))
                    {
                        input += @"\";
                    }
                    ZipFiles(input, output, password);
                    break;
                case zipAction.Decopmress:
                    // Make sure the output directory ends with a separator
                    if (!output.EndsWith(@"\"))
                    {
                        output += @"\";
                    }

                    // The delete flag comes from WhenDone: the two AndDeleteInput values pass
                    // true, and ShowMessage and HideMessage pass false.
                    switch (WhenDone)
                    {
                        case OnZipComplete.ShowMessage:
                        case OnZipComplete.HideMessage:
                            // This does not delete the zip file, unzipped
                            UnZipFiles(input, output, password,false);
                            break;
                        case OnZipComplete.ShowMessageAndDeleteInput:
                        case OnZipComplete.HideMessageAndDeleteInput:
                            // This deletes the zip file once unzipped
                            UnZipFiles(input, output, password, true);
                            break;
                    }
                    break;
            }
        }
        
        #endregion Public Methods
        #region Windows Control Form Stuff

        /// <summary>
        /// Designer-style setup; sizes and text come from the form's resources. With ControlBox
        /// turned off, the cancel button is the only control the user has.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZipFolderUtil));
            this.cancelButton = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();

            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ZipFolderUtil";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Only requests cancellation; the worker notices at its next entry, and the completion
        /// handler then closes the form.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            bw.CancelAsync();
        }

        /// <summary>
        /// Receives whole percentages between 1 and 100 from either worker; it runs on the thread
        /// that started the worker, so it can update the bar directly.
        /// </summary>
        private void OnProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Raised only by tarApp_ProgressChanged; zip runs update the progress bar directly and
        /// never raise this event.
        /// </summary>
        public event System.EventHandler<ProgressChangedEventArgs> ProgressChanged;

        #endregion Windows Control Form Stuff
        #region TAR

        /// <summary>
        /// Compresses the given directory using Tar.
        /// </summary>
        /// <param name="DirectoryToCompress">The directory to compress</param>
        /// <param name="ArchiveFile">The resulting archive file</param>
        /// <param name="tarCompressionMode">Compression mode</param>
        /// <param name="whenDone">Controls test to show when done</param>
        public void TarCompress(string DirectoryToCompress, string ArchiveFile, TarCompressionMode tarCompressionMode, OnZipOutputExists ZipOutputExists, OnZipComplete WhenDone)
        {
            // If the directory we are supposed to zip to exists..
            if (Directory.Exists(DirectoryToCompress) || File.Exists(DirectoryToCompress))
            {
                // Make a new instance of the Tar class..
                Tar tarApp = new Tar();

                // Tell it where to comunicate it's progress to
                tarApp.ProgressChanged += new System.EventHandler<ProgressChangedEventArgs>(tarApp_ProgressChanged);

                // And start the process
                tarApp.DoWork(ArchiveFile, DirectoryToCompress, tarCompressionMode, TarOperation.Create, WhenDone);

                // When it's done, raise an event for the Archive Complete
                if (ZipActionCompleted != null)
                {
                    // Tar.DoWork runs on the calling thread, so this event fires after it returns,
                    // and any exception from it skips the event. If the input exists neither as a
                    // folder nor as a file, nothing happens and no message is shown.
                    ZipActionCompleted(this, new ZipEventArgs(zipAction.CompressAll, zipActionStatus.Ok, DirectoryToCompress, ArchiveFile));
                }
            }
        }

        /// <summary>
        /// Decompresses the given archive file to a given directory location
        /// </summary>
        /// <param name="ArchiveFile">The archive to decompress</param>
        /// <param name="DirectoryToExtractTo">The directory to extract to</param>
        /// <param name="tarCompressionMode">Compression mode</param>
        public void TarExtract(string ArchiveFile, string DirectoryToExtractTo, TarCompressionMode tarCompressionMode, OnZipOutputExists ZipOutputExists, OnZipComplete WhenDone)
        {
            // If the archive file exists..
            if (File.Exists(ArchiveFile))
            {
                // Make a new instance of the Tar class..
                Tar tarApp = new Tar();

                // Tell it where to comunicate it's progress to
                tarApp.ProgressChanged += new System.EventHandler<ProgressChangedEventArgs>(tarApp_ProgressChanged);

                // And start the process
                tarApp.DoWork(ArchiveFile, DirectoryToExtractTo, tarCompressionMode, TarOperation.Extract, WhenDone);

                // When it's done, raise an event for the Decompression Complete

                if (ZipActionCompleted != null)
                {
                    // As with TarCompress, the status is always Ok because the event is only
                    // reached when DoWork returned normally.
                    ZipActionCompleted(this, new ZipEventArgs(zipAction.Decopmress, zipActionStatus.Ok, ArchiveFile, DirectoryToExtractTo));
                }
            }
            else
            {
                // A missing archive gets a message box but raises no completion event.
                MessageBox.Show(Resources.InputFileNotExist, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Re-raises Tar's progress with this form as the sender, passing the same event arguments
        /// object on unchanged.
        /// </summary>
        private void tarApp_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // This event bubbles up the stack..
            if (ProgressChanged != null)
            {
                ProgressChanged(this, e);
            }
        }

        #endregion Public Methods
    }
}

#endregion Namespace Declarations
