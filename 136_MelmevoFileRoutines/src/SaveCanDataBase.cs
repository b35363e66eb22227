using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using Melmevo.DataSource;
using Melmevo.FileRoutines.Properties;
using Melmevo.Utilities;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Provides functionality for saving a CAN Signals to a Databases File
    /// </summary>
    /// <remarks>New Class to Save CanSignals to a CAN Database File.</remarks>
    internal class SaveCanDataBase : FileBase
    {
        #region Private Methods

        /// <summary>
        ///  Saves the file Assynchronously
        /// </summary> 
        /// <param name="signals">Signals for the File</param>
        /// <param name="fileName">File name to save as</param>
        /// <param name="saveComplete">Action called when the file has been saved</param>
        /// <remarks>Create New SaveCanFile Class for Saving CAN Signal Databases Files</remarks>
        internal void SaveDbcAsync(Collection<CanFullSignal> signals, string fileName, Action<string> saveComplete)
        {
            BackgroundWorker bgw = new BackgroundWorker();
            
            // The extension check ignores case, so "log.dbc" stays as given, while "log" becomes
            // "log.DBC" and the completion check looks for that same name.
            if (!fileName.EndsWith(".dbc", StringComparison.OrdinalIgnoreCase))
            {
                fileName += ".DBC";
            }

            // The lambda captures fileName after the extension is added, so the worker writes to
            // the same path that the completion handler checks.
            bgw.DoWork += (s, e) => CanDataBase.SaveDbc(signals, fileName);

            bgw.RunWorkerCompleted += (s, e) =>
                {
                    if (saveComplete != null)
                    {
                        // The callback gets an empty string when the worker fails or no file exists
                        // at the path after the worker finishes, so callers test for empty rather
                        // than catching an exception.
                        saveComplete.Invoke(e.Error == null && File.Exists(fileName) ? fileName : string.Empty);
                    }
                };

            bgw.RunWorkerAsync();
        }
        #endregion
    }
}
