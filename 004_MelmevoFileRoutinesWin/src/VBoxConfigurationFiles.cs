using System;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Melmevo.FileRoutines.Win.Properties;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;

namespace Melmevo.FileRoutines.Win
{
    using LoadCompleteEventArgs = global::Melmevo.FileRoutines.VBoxConfigurationFiles.LoadCompleteEventArgs;

    /// <summary>
    /// Routines for loading configuration files and importing lane files.
    /// </summary>
    public class VBoxConfigurationFiles
    {
        #region Load

        /// <summary>
        /// Load a configuration file.
        /// </summary>
        /// <param name="loadComplete">The action that will run when the load action has completed</param>
        /// <param name="fileNameOrInitialFolder">The file name to load or an initial folder to open a file dialog</param>
        public static void Load(Action<LoadCompleteEventArgs> loadComplete, string fileNameOrInitialFolder = null)
        {
            //Routine to load selected file
            if (File.Exists(fileNameOrInitialFolder))
            {
                // An existing file bypasses the dialog entirely and is handed to the shared
                // loader, which then owns calling loadComplete.
                global::Melmevo.FileRoutines.VBoxConfigurationFiles.Load(loadComplete, fileNameOrInitialFolder);
                return;
            }

            //Otherwise create dialog to show the vbc files
            var openFileDialog = new OpenFileDialog
            {
                Filter = Resources.VbcFilter, Title = Resources.SelectFileToLoad,
            };

            // A path that is neither an existing file nor a folder, including null, still opens
            // the dialog at its default location.
            if (Directory.Exists(fileNameOrInitialFolder))
                openFileDialog.InitialDirectory = fileNameOrInitialFolder;

            // ShowDialog returns a nullable bool; .Value treats the dialog result as a plain true
            // or false.
            if (openFileDialog.ShowDialog().Value)
            {
                global::Melmevo.FileRoutines.VBoxConfigurationFiles.Load(loadComplete, openFileDialog.FileName);
                return;
            }

            // Cancel button was clicked, therefore, exit
            loadComplete?.Invoke(new LoadCompleteEventArgs(null, null));
        }

        /// <summary>
        /// Loads a VBC lane file, or creates a new one from a VBO file. 
        /// </summary>
        /// <param name="loadComplete">The completion action that runs after the load finishes</param>
        /// <param name="initialFolder">The initial folder that's opened in the file dialog</param>
        public static void LoadOrCreateAndLoadLaneFile(Action<LoadCompleteEventArgs> loadComplete, string initialFolder = null)
        {
            //Create dialog to show the vbc files
            var openFileDialog = new OpenFileDialog
            {
                Filter = Resources.LaneFilesFilter, Title = Resources.SelectFileToLoad,
            };

            if (Directory.Exists(initialFolder))
                openFileDialog.InitialDirectory = initialFolder;

            if (openFileDialog.ShowDialog().Value)
            {
                // Extension matching is case-insensitive because it is upper-cased first; any
                // extension other than the three listed falls through without calling
                // loadComplete.
                switch (Path.GetExtension(openFileDialog.FileName).ToUpper())
                {
                    case ".VBC":
                        global::Melmevo.FileRoutines.VBoxConfigurationFiles.Load(loadComplete, openFileDialog.FileName);
                        break;

                    case ".VBO":
                        //convert to vbc, then call this Load again
                        var saveAsDialog = new SaveFileDialog
                        {
                            Filter = Resources.VbcFilter,
                            Title = Resources.SaveFileAs,
                            InitialDirectory = Path.GetDirectoryName(openFileDialog.FileName)
                        };
                        // Cancelling the save dialog is reported like cancelling the open dialog,
                        // with empty completion arguments.
                        if (saveAsDialog.ShowDialog().Value)
                            CreateVbcLaneFile(openFileDialog.FileName, saveAsDialog.FileName, loadComplete);
                        else
                            loadComplete?.Invoke(new LoadCompleteEventArgs(null, null));
                        break;

                    case ".VBB":
                        // This branch shows a message but does not call loadComplete, so the
                        // caller is not told the load ended.
                        MessageBox.Show("File extension " + Path.GetExtension(openFileDialog.FileName).ToUpper() + " not handled.");
                        break;
                }
            }
            else if (loadComplete != null)
                //User aborted
                loadComplete(new LoadCompleteEventArgs(null, null));
        }
        #endregion

        #region Import

        /// <summary>
        /// Creates a VBC lane file from the original VBO or VBB file. Then continues to Load the new lane file that went through the downsampling procedure 
        /// </summary>
        /// <param name="inFile">The original VBO or VBB file</param>
        /// <param name="outFile">The output filename after the changes have been made</param>
        /// <param name="onComplete">The action that runs once the new lane file has been loaded</param>
        private static void CreateVbcLaneFile(string inFile, string outFile, Action<LoadCompleteEventArgs> onComplete)
        {
            // Loading is asynchronous: onComplete is reached only through the nested callbacks
            // below, so this method returns before the lane file exists.
            global::Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.Load(inFile, args =>
            {
                // All four checks must pass; a null ParsedData makes each comparison false, so
                // empty or unparsed files produce no lane and onComplete is never invoked.
                if ((args.ParsedData?.Details.LineCount > 0) &&
                    (args.ParsedData?.Data?.LatitudeMinutes?.Count > 0) &&
                    (args.ParsedData?.Data?.LongitudeMinutes?.Count > 0) &&
                    (args.ParsedData?.Data?.HeightMetres?.Count > 0))
                {
                    // The lane is built from the raw samples in WGS84; origin and lane are
                    // returned through out parameters.
                    HelperFunctions.GetLaneDataWGS84(args.ParsedData.Samples, out var origin, out var lane,false, false, null, true, true);

                    //Proceed only upon successful lane generation
                    if (lane != null)
                    {
                        // The origin is converted to the Geodetic type the save routine expects
                        // before the downsampled lane is written to outFile.
                        global::Melmevo.FileRoutines.VBoxConfigurationFiles.SaveDownSampledLane((Geodetic)origin.ToOldGeodetic(), lane, saveArgs =>
                        {
                            // The saved file is reloaded only if it actually exists on disk, so a
                            // failed save leaves the caller without a completion call.
                            if (saveArgs.TheFile != null && File.Exists(saveArgs.TheFile.FullName))
                                Load(onComplete, saveArgs.TheFile.FullName);
                        }, outFile);
                    }
                }
            });
        }

        #endregion
    }
}
