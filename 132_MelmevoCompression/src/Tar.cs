#region Using Statements

using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

#endregion Using Statements

#region Namespace Declarations

namespace Melmevo.Compression
{
    /// <summary>
    /// Class that performs the compression operation (thread class)
    /// </summary>
    internal class Tar
    {
        #region Public Events
        
        /// <summary>
        /// Raised synchronously on the thread that calls DoWork.
        /// </summary>
        internal event System.EventHandler<ProgressChangedEventArgs> ProgressChanged;
        
        #endregion Public Events

        /// <summary>
        /// The current directory is process-wide, so it is saved before the write loop changes it
        /// and restored afterwards.
        /// </summary>
        private string oldDirectory;

        #region Public Methods

        /// <summary>
        /// Method to zip or unzip a given file (type in archive name in the dlgbox)
        /// </summary>
        internal void DoWork(string ArchiveFile, string DirectoryName, TarCompressionMode tarCompressionMode, TarOperation operation,OnZipComplete whenDone)
        {
            // Create a TarArchive instance
            TarArchive archive = null;

            // The working stream
            Stream OutStream = null;

            // And if we are creating an archive, this will track the files that need to be added
            ArrayList FilesToAdd = null;

            // All work is synchronous. An operation other than Create or Extract leaves archive
            // null and does nothing.
            if (operation == TarOperation.Create)
            {
                // Check if the ArchiveFile directory exists, if not create it
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(ArchiveFile)) && !Directory.Exists(Path.GetDirectoryName(ArchiveFile)))
                {
                    // Creates every missing folder on the archive's path.
                    Directory.CreateDirectory(Path.GetDirectoryName(ArchiveFile));
                }

                // Create an Output file stream..
                OutStream = File.Create(ArchiveFile);

                // Depending on what we have been asked to do - wrap that file stream in the appropriate type of compression stream
                if (OutStream != null)
                {
                    // A mode not listed here leaves the file stream unwrapped, giving a plain tar.
                    switch (tarCompressionMode)
                    {
                        case TarCompressionMode.Compress:
                            // We are just performing a compression, so we will capture the output and wrap the file stream in a Deflate compression stream
                            OutStream = new DeflaterOutputStream(OutStream);
                            break;
                        case TarCompressionMode.Gzip:
                            OutStream = new GZipOutputStream(OutStream);
                            break;
                        case TarCompressionMode.Bzip2:
                            // 9 selects the largest bzip2 block size, 900 000 bytes.
                            OutStream = new BZip2OutputStream(OutStream, 9);
                            break;
                    }

                    // Get a list of files that need to be added to the archive (this will also add any subdirectories)
                    FilesToAdd = GenerateFileList(Directory.Exists(DirectoryName) ? Path.GetFullPath(DirectoryName) : DirectoryName, Path.GetFullPath(ArchiveFile));

                    // Create the resulting archive of files in the 'file' stream..
                    archive = TarArchive.CreateOutputTarArchive(OutStream, 20);
                    
                    // Get the current directory an store it in oldDirectory..
                    oldDirectory = Directory.GetCurrentDirectory();

                    // Set the current directory to the one to be zipped..
                    if (Directory.Exists(DirectoryName))
                    {
                        // Only for a folder. A single input file leaves the current directory
                        // unchanged.
                        Directory.SetCurrentDirectory(DirectoryName);
                    }
                }
            }
            else if (operation == TarOperation.Extract)
            {
                OutStream = File.OpenRead(ArchiveFile);

                if (OutStream != null)
                {
                    // The mode must match the one the archive was written with; the mapping
                    // mirrors Create.
                    switch (tarCompressionMode)
                    {
                        case TarCompressionMode.Compress:
                            // We are just performing a de-compression, so we will wrap the file stream in an inflate stream
                            OutStream = new InflaterInputStream(OutStream);
                            break;
                        case TarCompressionMode.Gzip:
                            OutStream = new GZipInputStream(OutStream);
                            break;
                        case TarCompressionMode.Bzip2:
                            OutStream = new BZip2InputStream(OutStream);
                            break;
                    }

                    archive = TarArchive.CreateInputTarArchive(OutStream, 20);
                }
            }

            // If that worked..
            if (archive != null)
            {
                // Here the DeleteInput values only make extraction overwrite existing files; the
                // other values keep them. Nothing is deleted in this class.
                if (whenDone == OnZipComplete.HideMessageAndDeleteInput || whenDone == OnZipComplete.ShowMessageAndDeleteInput)
                {
                    archive.SetKeepOldFiles(false);
                }
                else
                {
                    archive.SetKeepOldFiles(true);
                }
                // Written entries get user id 0, an empty user name, group id 0 and group name
                // None instead of the file owner's values.
                archive.SetUserInfo(0, string.Empty, 0, "None");
                if (operation == TarOperation.Create)
                {
                    // Define a value that represents teh progress for each file added..
                    double progressStep = 0;
                    // Each item advances progress by the same share. Example: 4 items give 25
                    // each. The list always holds at least one item, so the count is never zero.
                    double progressValue = 100.0 / ((ArrayList)FilesToAdd).Count; // this gets the total count from teh arraylist

                    // For every file in the array list..
                    foreach (string fileName in FilesToAdd)
                    {
                        // Create a TarEntry from the filename and write that to teh archive also writing the file..
                        TarEntry entry = TarEntry.CreateEntryFromFile(fileName);
                        // recurse is true, but the list names only files and empty leaf folders.
                        archive.WriteEntry(entry, true);
                        // Calculate the new progress value..
                        progressStep += progressValue;
                        // manipulate the dots
                        string progressMessage = Compression.Properties.Resources.Compressing + " ";
                        // progressStep % 6 gives 0 to 5 dots. Example: 4 items show 1, 2, 3 and 4
                        // dots at 25, 50, 75 and 100.
                        for (int i = 0; i < (int)(progressStep % 6); i++)
                        {
                            progressMessage += ".";
                        }
                        // Raise the Progress event..
                        if (ProgressChanged != null)
                        {
                            ProgressChanged(this, new ProgressChangedEventArgs(progressStep, progressMessage));
                        }
                    }
                    // And change the base directory back to the start of the filename passed in..
                    Directory.SetCurrentDirectory(oldDirectory);
                }
                else if (operation == TarOperation.Extract)
                {
                    // Create the destination directory if it doesn't exist
                    if (!Directory.Exists(DirectoryName))
                    {
                        Directory.CreateDirectory(DirectoryName);
                    }

                    // Extract the files to the dircetoy we have chosen..
                    // this isnt really a progress event
                    dotCount = 0;
                    // TarArchive gives no total, so each extracted entry only advances the dots
                    // and progress stays at 0.
                    archive.ProgressMessageEvent += new ProgressMessageHandler(archive_ProgressMessageEvent);
                    archive.ExtractContents(DirectoryName);
                }

                // Tidy up after ourselves by closing everything..
                archive.Close();
                OutStream.Close();

                // Only ShowMessage shows a box; the other values show none.
                if (whenDone == OnZipComplete.ShowMessage)
                {
                    if (operation == TarOperation.Create)
                    {
                        MessageBox.Show(Compression.Properties.Resources.ZippedOK, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else if (operation == TarOperation.Extract)
                    {
                        MessageBox.Show(Compression.Properties.Resources.UnZippedOK, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
        }

        private byte dotCount;
        /// <summary>
        /// Rotating dots for extraction. dotCount runs from 0 to 6 and then wraps, so the messages
        /// show 0, 1, ... 6 dots, then 0 again.
        /// </summary>
        private void archive_ProgressMessageEvent(TarArchive archive, TarEntry entry, string message)
        {
            string progressMessage = Compression.Properties.Resources.Decompressing;
            for (int i = 0; i < dotCount; i++)
                progressMessage += '.';

            if (dotCount++ > 5)
                dotCount = 0;

            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(0.0, progressMessage));
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// This procedure generates a full list of all the files in the directory given and all
        /// sub-directories..
        /// </summary>
        /// <param name="Dir">string: The directory where the archive will be created from</param>
        /// <returns>Array of stings - the files to be archived</returns>
        private ArrayList GenerateFileList(string Dir, string ArchiveFile)
        {
            // Create a filelist ArrayList
            ArrayList fileList = new ArrayList();

            // this part will bring down the files in the main directory
            bool Empty = true;

            // A path that is not a folder is taken as a single file and listed as it is.
            if (Directory.Exists(Dir))
            {
                // Loop through the directory finding all the files..
                foreach (string file in Directory.GetFiles(Dir)) // add the files in the directory
                {
                    // This is an exact, case-sensitive string comparison. The archive is left out
                    // only when ArchiveFile is spelled the way Directory.GetFiles returns it, as
                    // the folder path plus the file name.
                    if (file != ArchiveFile)
                    {
                        fileList.Add(file);
                        Empty = false;
                    }
                }

                if (Empty)
                {
                    // A folder holding only subfolders gets no item; its subfolders' items imply
                    // it.
                    if (Directory.GetDirectories(Dir).Length == 0)  // if empty directory, add
                    //directory to zip so that it is recreated on unzip
                    {
                        // The "/" suffix marks the item as a folder.
                        fileList.Add(Dir + "/");
                    }
                }

                // Loop throught the subdirectories, performing this same task recursively..
                foreach (string dirs in Directory.GetDirectories(Dir)) // recursive
                {
                    // Add any retrieved files to the fileList ArrayList
                    foreach (object obj in GenerateFileList(dirs, ArchiveFile))
                    {
                        fileList.Add(obj);
                    }
                }
            }
            else
            {
                // Only one file
                fileList.Add(Dir);
            }

            // return the file list ArrayList
            return fileList;
        }

        #endregion Private Methods
    }
}

#endregion Namespace Declarations
