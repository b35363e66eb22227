/*
 * Shows an open dialog limited to Google Earth files and passes the chosen path and optional
 * callback to the shared KML loader.
 */
using System;
using Microsoft.Win32;
using System.Windows.Threading;
using Melmevo.FileRoutines.Win.Properties;
using KmlFileRoutines = Melmevo.FileRoutines.KmlFile;

namespace Melmevo.FileRoutines.Win
{
    /// <summary>
    ///     Class containing static methods for loading Kml data files
    /// </summary>
    public class KmlFile
    {
        public static void Load(Action<KmlFileRoutines.LoadCompleteEventArgs> loadDataFileComplete = null)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = Resources.GoogleEarthFileFilter, Title = Resources.SelectFileToLoad };
            bool? result = openFileDialog.ShowDialog();
            // On cancel nothing is loaded and the callback is not invoked.
            if (result.Value)
            {
                KmlFileRoutines.Load(openFileDialog.FileName, loadDataFileComplete);
            }
        }
    }
}
