using System;
using System.Windows.Forms;
using Melmevo.DataTypes;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Public entry point. It starts the loads and re-raises their events with this object as
    /// sender.
    /// </summary>
    public partial class FileRoutines
    {
        /// <summary>
        /// Holds only the current data-file load; IsBusy and CancelFileLoad see this load and no
        /// other.
        /// </summary>
        private LoadMelmevoDataFile newFile;

        /// <summary>
        /// Triggered when file loading has completed.
        /// </summary>
        public event EventHandler<FileStatusCompleteEventArgs> FileStatusComplete;

        /// <summary>
        /// Triggered when a Melmevo Data File section has been read.
        /// </summary>
        public event EventHandler<FileSectionCompleteEventArgs> MelmevoDataFileSectionLoaded;

        /// <summary>
        /// Triggered when file loading has completed.
        /// </summary>
        public event EventHandler<SplitFileStatusCompleteEventArgs> SplitFileStatusComplete;

        /// <summary>
        /// Triggered when file loading has completed.
        /// </summary>
        public event EventHandler<CANSignalFileStatusCompleteEventArgs> CANSignalFileStatusComplete;

        /// <summary>
        /// Triggered when a file has updated its progress.
        /// </summary>
        public event EventHandler<FileProgressEventArgs> FileProgressUpdated;

        /// <summary>
        /// Indicates whether the class is busy working on a request
        /// </summary>
        public bool IsBusy
        {
            get
            {
                bool isBusy = false;
                // Split, section and CAN loads are not stored, so they never count as busy.
                if (newFile != null && newFile.fileLoader != null)
                    isBusy = newFile.fileLoader.IsBusy;

                return isBusy;
            }
        }

        /// <summary>
        /// Cancels the current load operation if being performed.
        /// </summary>
        public void CancelFileLoad()
        {
            // This only sends a request; the worker has to check for cancellation itself.
            if (newFile != null && newFile.fileLoader != null)
                newFile.fileLoader.CancelAsync();
        }

        /// <summary>
        /// Reads data from a section in a specified Melmevo Data File.
        /// </summary>
        /// <param name="SectionHeader">
        /// The header of the section in the file to be read.        
        /// </param>
        public void ReadMelmevoDataFileSection(string SectionHeader)
        {
            // The filter lists VBO first and then DBN. Nothing is read if the dialog is cancelled.
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(Resources.VBOFileFilter);
                sb.Append("|");
                sb.Append(Resources.DBNFileFilter);

                openFileDialog.Filter = sb.ToString();
                openFileDialog.Title = Resources.SelectFile;

                if (openFileDialog.ShowDialog().Equals(DialogResult.OK))
                    ReadMelmevoDataFileSection(openFileDialog.FileName, SectionHeader);
            }
        }

        /// <summary>
        /// Reads data from a section in a specified Melmevo Data File.
        /// </summary>
        /// <param name="FileName">
        /// The file to load.
        /// </param>
        /// <param name="SectionHeader">
        /// The header of the section in the file to be read.        
        /// </param>
        public void ReadMelmevoDataFileSection(string FileName, string SectionHeader)
        {
            // A separate loader that is not stored in newFile, so it cannot be cancelled through
            // CancelFileLoad.
            LoadMelmevoDataFile f = new LoadMelmevoDataFile();
            f.NewMelmevoDataFileSectionLoaded += newFile_NewMelmevoDataFileSectionLoaded;
            f.NewMelmevoDataFileProgress += OnNewMelmevoDataFileProgress;
            f.LoadNewMelmevoDataFileSection(FileName, SectionHeader);
        }

        private void newFile_NewMelmevoDataFileSectionLoaded(object sender, FileSectionCompleteEventArgs e)
        {
            if (MelmevoDataFileSectionLoaded != null)
                MelmevoDataFileSectionLoaded(this, e);
        }

        /// <summary>
        /// Loads the specified Melmevo Data File.
        /// </summary>
        /// <param name="FileName">
        /// The file to load.
        /// </param>
        public void LoadMelmevoDataFile(parsedData ParsedData, string FileName)
        {
            // new FileType[1] holds a single default value, FileType.ALL.
            LoadMelmevoDataFile(ParsedData, FileName, string.Empty, new FileType[1]);
        }

        /// <summary>
        /// Loads the specified Melmevo Data File.
        /// </summary>
        /// <param name="FileName">
        /// The file to load.
        /// </param>
        /// <param name="InitialDir">
        /// The directory where the file exists.
        /// </param>
        public void LoadMelmevoDataFile(parsedData ParsedData, string FileName, string InitialDir)
        {
            LoadMelmevoDataFile(ParsedData, FileName, InitialDir, new FileType[1]);
        }

        /// <summary>
        /// Loads a Melmevo Data File.
        /// </summary>
        /// <param name="filetypes">
        /// File filter selection for the open file dialog.
        /// </param>
        public void LoadMelmevoDataFile(parsedData ParsedData, params FileType[] filetypes)
        {
            LoadMelmevoDataFile(ParsedData, string.Empty, string.Empty, filetypes);
        }

        /// <summary>
        /// Loads a Melmevo Data File.
        /// </summary>
        /// <param name="InitialDir">
        /// The directory where the file should be loaded from.
        /// </param>
        /// <param name="filetypes">
        /// File filter selection for the open file dialog.
        /// </param>
        public void LoadMelmevoDataFile(parsedData ParsedData, string InitialDir, params FileType[] filetypes)
        {
            LoadMelmevoDataFile(ParsedData, string.Empty, InitialDir, filetypes);
        }

        /// <summary>
        /// Loads a Melmevo Data File.
        /// </summary>
        private void LoadMelmevoDataFile(parsedData ParsedData, string FileName, string InitialDir, params FileType[] filetypes)
        {
            // Replaces any earlier loader reference, but does not cancel that loader.
            newFile = new LoadMelmevoDataFile();
            newFile.NewMelmevoDataFileProgress += OnNewMelmevoDataFileProgress;
            newFile.NewMelmevoDataFileLoaded += OnNewMelmevoDataFileLoaded;
            newFile.LoadNewMelmevoDataFile(ParsedData, FileName, InitialDir, filetypes);
        }

        private void OnNewMelmevoDataFileLoaded(object sender, FileStatusCompleteEventArgs e)
        {
            if (FileStatusComplete != null)
                FileStatusComplete(this, e);

            // Cleared after the current load completes so that IsBusy reports false.
            if (ReferenceEquals(sender, newFile))
                newFile = null;
        }

        /// <summary>
        /// Loads a Split File, either a DSF, SPL or VBO split file.
        /// </summary>
        public void LoadSplitFile()
        {
            LoadSplitFile(string.Empty, string.Empty);
        }

        /// <summary>
        /// Loads the specified Split File, either a DSF, SPL or VBO split file.
        /// </summary>
        /// <param name="FileName">
        /// The file to load.
        /// </param>
        public void LoadSplitFile(string FileName)
        {
            LoadSplitFile(FileName, string.Empty);
        }

        /// <summary>
        /// Loads the specified Split File, either a DSF, SPL or VBO split file.
        /// </summary>
        /// <param name="FileName">
        /// The file to load.
        /// </param>
        /// <param name="InitialDir">
        /// The directory where the file exists.
        /// </param>
        public void LoadSplitFile(string FileName, string InitialDir)
        {
            // The default allows SPL, DSF and VBO files.
            FileType[] filter = { FileType.SPL, FileType.DSF, FileType.VBO };
            LoadSplitFile(FileName, InitialDir, filter);
        }

        /// <summary>
        /// Loads the specified Split File, either a DSF, SPL or VBO split file.
        /// </summary>
        /// <param name="FileName">
        /// The file to load.
        /// </param>
        /// <param name="filter">
        /// The type of split file to be loaded. Only file types specified will be allowed to be selected.
        /// </param>
        public void LoadSplitFile(string FileName, params FileType[] filter)
        {
            LoadSplitFile(FileName, string.Empty, filter);
        }

        /// <summary>
        /// Loads the specified Split File, either a DSF, SPL or VBO split file.
        /// </summary>
        /// <param name="FileName">
        /// The file to load.
        /// </param>
        /// <param name="filter">
        /// The type of split file to be loaded. Only file types specified will be allowed to be selected.
        /// </param>
        /// <param name="InitialDir">
        /// The directory where the file exists.
        /// </param>
        public void LoadSplitFile(string FileName, string InitialDir, params FileType[] filter)
        {
            // Each call builds its own loader, so several split loads can run at once.
            LoadSplitFile f = new LoadSplitFile();
            f.NewSplitFileLoaded += OnNewSplitFileLoaded;
            f.LoadNewSplitFile(FileName, InitialDir, filter);
        }

        private void OnNewSplitFileLoaded(object sender, SplitFileStatusCompleteEventArgs e)
        {
            if (SplitFileStatusComplete != null)
                SplitFileStatusComplete(this, e);
        }

        /// <summary>
        /// Save a SPL, DSF or VBO split file.
        /// </summary>
        /// <param name="Splits">
        /// The Splits to save.
        /// </param>
        /// <remarks>
        /// Saves to default file type DSF.
        /// </remarks>
        public void SaveSplitFile(Splits Splits)
        {
            SaveSplitFile(Splits, string.Empty, string.Empty);
        }

        /// <summary>
        /// Save a SPL, DSF or VBO split file.
        /// </summary>
        /// <param name="Splits">
        /// The Splits to save.
        /// </param>
        /// <param name="FileName">
        /// The filename to save the file as.
        /// </param>
        /// <remarks>
        /// Saves to default file type DSF.
        /// </remarks>
        public void SaveSplitFile(Splits Splits, string FileName)
        {
            SaveSplitFile(Splits, FileName, string.Empty);
        }

        /// <summary>
        /// Save a SPL, DSF or VBO split file.
        /// </summary>
        /// <param name="Splits">
        /// The Splits to save.
        /// </param>
        /// <param name="FileName">
        /// The filename to save the file as.
        /// </param>
        /// <param name="InitialDir">
        /// The directory where the file should be saved to.
        /// </param>
        /// <remarks>
        /// Saves to default file type DSF.
        /// </remarks>
        public void SaveSplitFile(Splits Splits, string FileName, string InitialDir)
        {
            // The default save filter is SPL and DSF only, and the first entry is the default
            // type.
            FileType[] filter = { FileType.SPL, FileType.DSF };
            SaveSplitFile(Splits, FileName, InitialDir, filter);
        }

        /// <summary>
        /// Save a SPL, DSF or VBO split file.
        /// </summary>
        /// <param name="Splits">
        /// The Splits to save.
        /// </param>
        /// <param name="filter">
        /// The file type to save to, first type is the default file type.
        /// </param>
        public void SaveSplitFile(Splits Splits, string FileName, params FileType[] filter)
        {
            SaveSplitFile(Splits, FileName, string.Empty, filter);
        }

        /// <summary>
        /// Save a SPL, DSF or VBO split file.
        /// </summary>
        /// <param name="Splits">
        /// The Splits to save.
        /// </param>
        /// <param name="filter">
        /// The file type to save to, first type is the default file type.
        /// </param>
        /// <param name="FileName">
        /// The filename to save the file as.
        /// </param>
        /// <param name="InitialDir">
        /// The directory where the file should be saved to.
        /// </param>
        public void SaveSplitFile(Splits Splits, string FileName, string InitialDir, params FileType[] filter)
        {
            SaveSplitFile f = new SaveSplitFile();
            f.SaveNewSplitFile(Splits, FileName, InitialDir, filter);
        }

        /// <summary>
        /// Loads a DBC or CANTran signal definition file.
        /// </summary>
        public void LoadCANDatabaseFile()
        {
            // new CANFileTypes[1] holds a single default value, CANFileTypes.ALL.
            LoadCANDataBase(string.Empty, string.Empty, new CANFileTypes[1]);
        }

        /// <summary>
        /// Loads the specified DBC or CANTran signal definition file.
        /// </summary>
        /// <param name="filename">
        /// The file to load.
        /// </param>
        public void LoadCANDatabaseFile(string filename)
        {
            LoadCANDataBase(filename, string.Empty, new CANFileTypes[1]);
        }

        /// <summary>
        /// Loads a DBC or CANTran signal definition file.
        /// </summary>
        /// <param name="InitialDir">
        /// The directory where the file is to be loaded from.
        /// </param>
        /// <param name="filetypes">
        /// File filter selection for the open file dialog.
        /// </param>
        public void LoadCANDatabaseFile(string InitialDir, params CANFileTypes[] filetypes)
        {
            LoadCANDataBase(string.Empty, InitialDir, filetypes);
        }

        /// <summary>
        /// Loads a DBC or CANTran signal definition file.
        /// </summary>
        /// <param name="InitialDir">
        /// The directory where the file is to be loaded from.
        /// </param>
        /// <param name="filename">
        /// The filename to be loaded.
        /// </param>
        public void LoadCANDatabaseFile(string InitialDir, string filename, params CANFileTypes[] filetypes)
        {
            // Watch the argument order: the public overload takes InitialDir first, but the
            // private one takes filename first.
            LoadCANDataBase(filename, InitialDir, filetypes);
        }

        private void LoadCANDataBase(string filename, string InitialDir, params CANFileTypes[] filetypes)
        {
            LoadCANDatabaseFile f = new LoadCANDatabaseFile();
            f.NewCANSignalFileLoaded += new EventHandler<CANSignalFileStatusCompleteEventArgs>(newCANSignalFile_NewCANSignalFileLoaded);
            // CAN progress goes through the same handler, so it shows up in FileProgressUpdated.
            f.NewCANSignalFileProgress += OnNewMelmevoDataFileProgress;
            f.LoadNewCANDatabaseFile(filename, InitialDir, filetypes);
        }

        private void newCANSignalFile_NewCANSignalFileLoaded(object sender, CANSignalFileStatusCompleteEventArgs e)
        {
            if (CANSignalFileStatusComplete != null)
                CANSignalFileStatusComplete(this, e);
        }

        private void OnNewMelmevoDataFileProgress(object sender, FileProgressEventArgs e)
        {
            if (FileProgressUpdated != null)
                FileProgressUpdated(this, e);
        }
    }
}
