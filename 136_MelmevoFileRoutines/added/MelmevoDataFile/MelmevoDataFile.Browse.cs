using System;
using System.Windows;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class MelmevoDataFile
    {
        /// <summary>The kinds of file that Load offers the user to pick; the Windows file routines combine them in one filter.</summary>
        [Flags]
        public enum FileType
        {
            None = 0,

            /// <summary>A VBO data file.</summary>
            Vbo = 1,

            /// <summary>A VBB (flight data) file.</summary>
            FlightData = 2,

            /// <summary>A DBN (binary) data file.</summary>
            Dbn = 4,

            /// <summary>A circuit file.</summary>
            Cir = 8,

            /// <summary>A VBO data file.</summary>
            DataFile = Vbo
        }

        /// <summary>
        /// Raised when a load started by Load(FileType, ...) ends; ParsedData is null when the user
        /// picked no file or the file could not be read.
        /// </summary>
        public static event EventHandler<LoadCompleteEventArgs> LoadComplete;

        /// <summary>
        /// Asks the user for a file of the given type (on the application's UI thread when there is
        /// one) and loads it in the background, CAN channels only when asked for, then raises
        /// LoadComplete.
        /// </summary>
        public static void Load(FileType fileType, bool loadCanChannels, string initialDirectory)
        {
            string fileName = null;
            Action ask = () =>
            {
                var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Data files (*.vbo)|*.vbo", InitialDirectory = initialDirectory ?? string.Empty };
                if (dialog.ShowDialog() == true) fileName = dialog.FileName;
            };
            if (Application.Current != null) Application.Current.Dispatcher.Invoke(ask); else ask();

            if (fileName == null)
            {
                LoadComplete?.Invoke(null, new LoadCompleteEventArgs(null));
                return;
            }

            var channels = loadCanChannels ? GetAllChannels() : GetAllChannels() & ~RequiredChannel.Can;
            Load(channels, GetAllCalculatedChannels(), fileName, args => LoadComplete?.Invoke(null, args));
        }
    }
}
