using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.FileRoutines.Win.Properties;
using Microsoft.Win32;
using System.Text;
using System.IO;
using System.Windows;
using Melmevo.FileRoutines.MelmevoDataFile;
using DataFileRoutines = Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile;

namespace Melmevo.FileRoutines.Win
{
    /// <summary>
    ///     Class containing static methods for loading/saving VBO data files
    /// </summary>
    public static class MelmevoDataFile
    {
        /// <summary>
        /// This method provides a way to load data from a type of data file, using the supplied requirements.
        /// With the calculated channel requirements being defaulted to all 
        /// </summary>
        public static void Load(bool allowMultipleSelect = false, Action<LoadCompleteEventArgs> loadDataFileComplete = null)
        {
            // Defaults to the three run data formats that can be opened here, so FlightData files
            // stay hidden unless asked for by type.
            Load(DataFileRoutines.FileType.Vbo | DataFileRoutines.FileType.Dbn | DataFileRoutines.FileType.Cir, allowMultipleSelect, loadDataFileComplete);
        }

        /// <summary>
        /// This method provides a way to load data from a type of data file, using the supplied requirements.
        /// With the calculated channel requirements being defaulted to all 
        /// </summary>
        public static void Load(bool allowMultipleSelect, Action<LoadCompleteEventArgs> loadDataFileComplete, string initialDirectory)
        {
            // Unlike the other short overloads, this one forwards an initial directory, so it has
            // to spell out the all-channel requirements itself.
            Load(DataFileRoutines.GetAllChannels(),
                DataFileRoutines.GetAllCalculatedChannels(),
                DataFileRoutines.FileType.Vbo | DataFileRoutines.FileType.Dbn | DataFileRoutines.FileType.Cir, allowMultipleSelect,
                loadDataFileComplete,
                initialDirectory);
        }

        /// <summary>
        /// This method provides a way to load data from a type of data file, using the supplied requirements.
        /// With the calculated channel requirements being defaulted to all 
        /// </summary>
        /// <param name="fileType">The type of data file that the user will be allowed to load data from</param>
        public static void Load(
            DataFileRoutines.FileType fileType, bool allowMultipleSelect = false, Action<LoadCompleteEventArgs> loadDataFileComplete = null)
        {
            Load(DataFileRoutines.GetAllChannels(), DataFileRoutines.GetAllCalculatedChannels(),
                fileType, allowMultipleSelect, loadDataFileComplete);
        }

        /// <summary>
        /// This method provides a way to load data from a type of data file, using the supplied requirements.
        /// With the calculated channel requirements being defaulted to all 
        /// </summary>
        /// <param name="requiredChannels">The channels required from the user's selected file</param>
        public static void Load(
            RequiredChannel requiredChannels, bool allowMultipleSelect = false, Action<LoadCompleteEventArgs> loadDataFileComplete = null)
        {
            Load(requiredChannels, DataFileRoutines.GetAllCalculatedChannels(), DataFileRoutines.FileType.Vbo | DataFileRoutines.FileType.Dbn | DataFileRoutines.FileType.Cir, allowMultipleSelect, loadDataFileComplete);
        }

        /// <summary>
        /// This method provides a way to load data from a type of data file, using the supplied requirements.
        /// </summary>
        /// <param name="requiredChannels">The channels required from the user's selected file</param>
        /// <param name="requiredCalculatedChannels">The calculated channels required from the user's selected file</param>
        public static void Load(
            RequiredChannel requiredChannels, RequiredCalculatedChannel requiredCalculatedChannels, bool allowMultipleSelect = false,
            Action<LoadCompleteEventArgs> loadDataFileComplete = null)
        {
            Load(requiredChannels, requiredCalculatedChannels, DataFileRoutines.FileType.Vbo | DataFileRoutines.FileType.Dbn | DataFileRoutines.FileType.Cir, allowMultipleSelect, loadDataFileComplete);
        }

        /// <summary>
        /// This method provides a way to load data from a type of data file, using the supplied requirements
        /// </summary>
        /// <param name="requiredChannels">The channels required from the user's selected file</param>
        /// <param name="requiredCalculatedChannels">The calculated channels required from the user's selected file</param>
        /// <param name="fileType">The type of data file that the user will be allowed to load data from</param>
        public static void Load(
            RequiredChannel requiredChannels,
            RequiredCalculatedChannel requiredCalculatedChannels,
            DataFileRoutines.FileType fileType,
            bool allowMultipleSelect = false,
            Action<LoadCompleteEventArgs> loadDataFileComplete = null,
            string initialDirectory = "",
            System.Windows.Window dialogOwner = null)
        {
            // Stays null when the dialog is never shown; a null result is handled the same as
            // Cancel below.
            bool? dialogResult = null;
            // The dialog is built inside the delegate so that, when an owner is given, it is
            // created and shown on the owner's dispatcher thread and not on the caller's thread.
            Func<string[]> showOpenFileDialog = () =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog { Filter = GetFilter(fileType), Title = Resources.SelectFileToLoad, Multiselect = allowMultipleSelect };
                if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
                {
                    openFileDialog.InitialDirectory = initialDirectory;
                }
                // The lambda writes to the captured dialogResult, so the value can only be read
                // after the delegate has run.
                dialogResult = openFileDialog.ShowDialog(dialogOwner);
                return openFileDialog.FileNames;
            };

            //Use the dialogOwner param, if we have one, invoke the show on that controls main thread
            //If not show the dialog on the current thread
            string[] fileNames = dialogOwner != null ?
                dialogOwner.Dispatcher.Invoke(showOpenFileDialog) :
                showOpenFileDialog();

            // On Cancel the callback gets one event with null data. The loop below still runs, but
            // a cancelled dialog normally gives no file names, so no load follows.
            if (!dialogResult.HasValue || !dialogResult.Value)
            {
                loadDataFileComplete?.Invoke(new LoadCompleteEventArgs(null));
            }

            // With Multiselect on, each chosen file is loaded on its own and raises its own
            // completion callback.
            foreach (var file in fileNames)
            {
                DataFileRoutines.Load(requiredChannels, requiredCalculatedChannels, file, loadDataFileComplete);
            }

        }

        /// <summary>
        /// Returns a filter string for the files we can load
        /// </summary>
        public static string GetFilter(DataFileRoutines.FileType fileType)
        {
            // None would add no filter entries, and the trailing-pipe Remove below would then run
            // on an empty builder with index -1.
            if (fileType == DataFileRoutines.FileType.None)
            {
                throw new ArgumentException("fileType cannot be of None");
            }
            StringBuilder filter = new StringBuilder();
            List<String> filterNames = new List<string>();
            // Each type adds a "description|pattern" pair from resources and a closing pipe, which
            // the Remove below takes off again.
            if ((fileType & DataFileRoutines.FileType.Vbo) == DataFileRoutines.FileType.Vbo)
            {
                filter.Append(Resources.VboFilter);
                filter.Append('|');
                filterNames.Add("*.VBO");
            }
            if ((fileType & DataFileRoutines.FileType.FlightData) == DataFileRoutines.FileType.FlightData)
            {
                filter.Append(Resources.VbbFilter);
                filter.Append('|');
                filterNames.Add("*.VBB");
            }
            if ((fileType & DataFileRoutines.FileType.Dbn) == DataFileRoutines.FileType.Dbn)
            {
                filter.Append(Resources.DbnFilter);
                filter.Append('|');
                filterNames.Add("*.DBN");
            }
            if ((fileType & DataFileRoutines.FileType.Cir) == DataFileRoutines.FileType.Cir)
            {
                filter.Append(Resources.CirFilter);
                filter.Append('|');
                filterNames.Add("*.CIR");
            }
            // Drops the last separator pipe so the string ends on a pattern, as the dialog's
            // Filter property expects.
            filter.Remove(filter.Length - 1, 1);
            // With two or more types, a combined entry goes first so the dialog opens on it.
            // Vbo|Dbn gives "All (*.VBO,*.DBN)|*.VBO;*.DBN|" placed before the single entries.
            if (filterNames.Count > 1)
            {
                StringBuilder typesFilter = new StringBuilder(Resources.AllDataFiles + " (");
                typesFilter.Append(string.Join(",", filterNames)).Append(")").Append('|').Append(string.Join(";", filterNames)).Append('|');
                filter.Insert(0, typesFilter.ToString());
            }
            return filter.ToString();
        }

        /// <summary>
        /// This overload builds its filter without the FlightData case and returns null on Cancel,
        /// or when no known type bit is set, instead of raising a callback.
        /// </summary>
        public static ParsedData LoadSynchronously(DataFileRoutines.FileType fileType, bool allowMultipleSelect = false, string initialDirectory = "")
        {
            StringBuilder filter = new StringBuilder();
            List<String> filterNames = new List<string>();
            if ((fileType & DataFileRoutines.FileType.Vbo) == DataFileRoutines.FileType.Vbo)
            {
                filter.Append(Resources.VboFilter);
                filter.Append('|');
                filterNames.Add("*.VBO");
            }
            if ((fileType & DataFileRoutines.FileType.Dbn) == DataFileRoutines.FileType.Dbn)
            {
                filter.Append(Resources.DbnFilter);
                filter.Append('|');
                filterNames.Add("*.DBN");
            }
            if ((fileType & DataFileRoutines.FileType.Cir) == DataFileRoutines.FileType.Cir)
            {
                filter.Append(Resources.CirFilter);
                filter.Append('|');
                filterNames.Add("*.CIR");
            }

            // If no supported type was requested the builder is empty, so the pipe removal and the
            // dialog are skipped and null is returned.
            if (!string.IsNullOrEmpty(filter.ToString()))
            {
                filter.Remove(filter.Length - 1, 1);
                if ((filterNames.Count > 1))
                {
                    var typesFilter = new StringBuilder(Resources.AllDataFiles + " (");
                    foreach (var item in filterNames)
                    {
                        typesFilter.Append(item);
                        typesFilter.Append(',');
                    }
                    // Removes the last comma so the list reads "*.VBO,*.DBN" before the
                    // description is ended with a pipe.
                    typesFilter.Remove(typesFilter.Length - 1, 1);
                    typesFilter.Append('|');
                    foreach (var item in filterNames)
                    {
                        typesFilter.Append(item);
                        typesFilter.Append(';');
                    }
                    // Removes the last semicolon so the pattern list reads "*.VBO;*.DBN".
                    typesFilter.Remove(typesFilter.Length - 1, 1);
                    typesFilter.Append('|');
                    filter.Insert(0, typesFilter.ToString());
                }

                OpenFileDialog openFileDialog = new OpenFileDialog { Filter = filter.ToString(), Title = Resources.SelectFileToLoad, Multiselect = allowMultipleSelect };

                if (!String.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
                {
                    openFileDialog.InitialDirectory = initialDirectory;
                }
                bool? fileDialog = openFileDialog.ShowDialog();
                if (fileDialog.Value)
                {
                    // Only FileName is used here, so with multiselect on only one of the chosen
                    // files is loaded.
                    return DataFileRoutines.LoadSynchronously(openFileDialog.FileName);
                }
            }
            return null;
        }

        /// <summary>
        /// Saves the supplied data in one of the RL data file formats
        /// </summary>
        /// <param name="data">The byte array containing the log data. Needs to be in the format of (VBO_REC*) -2 (for txt files) -1 (for bin files) 
        /// where each record just needs to be a byte array of the raw format 
        /// This function will then insert a 16bit timestamp at the start, increment it and split it at each record, according to its length before these records are saved.
        /// </param>
        /// <param name="logChannels1">The combination of 1Hz log channels 1. These flags will be found in the header section of the data file (e.g. col 4)</param>
        /// <param name="logChannels2">The combination of 1Hz log channels 2. These flags will be found in the header section of the data file (e.g. col 4)</param>
        /// <param name="canChannels">A list of can channels, where each tuple item is a name and value.</param>
        public static void SaveToVbo(List<Byte> data, UInt32 logChannels1, UInt32 logChannels2, List<Tuple<string,string>> canChannels)
        {
            // The filter holds only the VBO entry, and AddExtension adds its extension when the
            // user types a bare name.
            SaveFileDialog saveFileDialog = new SaveFileDialog { Filter = Resources.VboFilter, AddExtension = true, Title = Resources.SaveFileAs };
            bool? result = saveFileDialog.ShowDialog();
            if ((result.HasValue) && (result.Value))
            {
                DataFileRoutines.SaveToVbo(data, logChannels1, logChannels2, canChannels, saveFileDialog.FileName);
            }
        }
        
    }
}
