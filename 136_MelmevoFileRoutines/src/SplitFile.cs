using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Melmevo.FileRoutines
{
    /// <summary>Methods to load and save split and distance split files.  These files define course lines which help divide up session or instant laps.</summary>
    /// <remarks>
    /// It is usually easier for DataLogger software to plot the Latitude and Longitude waypoints that define course lines by Latitude and Longitude.
    /// For more accurate and consistent lap timing in the devices, it is recommended to use distances as these are sample rate independent
    /// and have a margin of error that you should expect to be less than 1 metre from the 'ideal' gateway course line distance.
    /// 
    /// It is possible to use a combination of the two types of course lines, and in such a scenario, you will have both a GPS and a distance event time
    /// for each lap.  You should use the distance event times to set the estimated GateTimes for each lap and then allow the Device to
    /// try and find the GPS crossing to improve the gateway accuracy.
    /// 
    /// The SplitFile class provides consistent and easy to use routines for 'Race Studio 2' format data loggers to load, create, manipulate and save Split Point or Distance Split Files.
    /// </remarks>
    public static class SplitFile
    {
        /// <summary>
        /// Internal, so progress is only visible inside this library.
        /// </summary>
        internal static event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public static event EventHandler<LoadCompleteEventArgs> LoadComplete;

        /// <summary>Load a split or distance split file asynchronously.</summary>
        /// <param name="fileName">The filename</param>
        /// <param name="loadSplitFileComplete"><see cref="LoadCompleteEventArgs"/> event.</param>
        public static void Load(string fileName, Action<SplitFile.LoadCompleteEventArgs> loadSplitFileComplete = null)
        {
            var loadSplitFile = new LoadSplitFile(fileName);
            loadSplitFile.PropertyChanged += (object s, PropertyChangedEventArgs e) =>
            {
                //Update progress
                if (e.PropertyName == "PercentComplete")
                {
                    ProgressChanged?.Invoke(null,
                        new ProgressChangedEventArgs(loadSplitFile.PercentComplete,
                        new Events.FileRoutinesUserState(loadSplitFile.TheFile, loadSplitFile.Status)));
                }
                //Load complete of requested file
                else if (e.PropertyName == "Result")
                {
                    ProgressChanged?.Invoke(null,
                     new ProgressChangedEventArgs(100,
                     new Events.FileRoutinesUserState(loadSplitFile.TheFile, string.Empty)));
                    loadSplitFileComplete?.Invoke(new LoadCompleteEventArgs(loadSplitFile.Result, fileName));
                    LoadComplete?.Invoke(null, new LoadCompleteEventArgs(loadSplitFile.Result, fileName));
                }
            };
        }

        /// <summary>
        /// Reports an aborted load as a null result with no file, through both the static event and
        /// the callback, without touching any running load.
        /// </summary>
        public static void UserAbortedLoad(Action<SplitFile.LoadCompleteEventArgs> loadSplitFileComplete = null)
        {
            LoadComplete?.Invoke(null, new LoadCompleteEventArgs(null, null));
            loadSplitFileComplete?.Invoke(new LoadCompleteEventArgs(null, null));
        }


        /// <summary>Event args for split load complete</summary>
        public class LoadCompleteEventArgs : EventArgs
        {
            /// <summary>The loaded split points.</summary>
            public readonly List<SplitPoint> SplitPoints;

            /// <summary>The file that was loaded.</summary>
            public readonly FileInfo TheFile;

            /// <summary>Event args for split load complete</summary>
            public LoadCompleteEventArgs(List<SplitPoint> splitPoints, string fileName)
            {
                this.SplitPoints = splitPoints;
                // A null or empty name gives a null TheFile rather than a FileInfo.
                this.TheFile = string.IsNullOrEmpty(fileName) ? null : new FileInfo(fileName);

            }
        }

        /// <summary>The type of file to load and save.</summary>
        [Flags()]
        public enum FileType
        {
            /// <summary>None</summary>
            None = 0,
            /// <summary>Split</summary>
            Spl = 1,
            /// <summary>Distance Split File</summary>
            Dsf = Spl << 1,
            /// <summary>A Virtual BOX file</summary>
            Vbo = Dsf << 1
        }

        public static event EventHandler<Events.SaveCompleteEventArgs> SaveComplete;

        /// <summary>Save a split or distance split file</summary>
        /// <param name="splits">A List of SplitPoint</param>
        /// <param name="fileName">The filename</param>
        /// <param name="synchronous">synchronous</param>
        public static void Save(IList<SplitPoint> splits, string fileName, bool synchronous = false)
        {
            if (synchronous)
            {
                SaveSplitFile.SaveSplDsf(splits, new FileInfo(fileName));
            }
            else
            {
                var saveSplitFile = new SaveSplitFile(splits, fileName);
                saveSplitFile.PropertyChanged += (object s, PropertyChangedEventArgs e) =>
                {
                    //Update progress
                    if (e.PropertyName == "PercentComplete")
                    {
                        ProgressChanged?.Invoke(null,
                        new ProgressChangedEventArgs(saveSplitFile.PercentComplete,
                        new Events.FileRoutinesUserState(saveSplitFile.TheFile, saveSplitFile.Status)));
                    }
                    //Save complete
                    else if (e.PropertyName == "Result")
                    {
                        ProgressChanged?.Invoke(null,
                         new ProgressChangedEventArgs(100,
                         new Events.FileRoutinesUserState(saveSplitFile.TheFile, string.Empty)));
                        SaveComplete?.Invoke(null, new Events.SaveCompleteEventArgs(saveSplitFile.Result, saveSplitFile.ErrorMessage));
                    }
                };
            }
        }
    }
}
