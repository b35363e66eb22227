/*
 * Gathers the progress reports of MelmevoDataFile, CanDataBase and SplitFile into one static
 * ProgressChanged event, forwarding their sender and arguments unchanged. It also holds two small
 * carriers that pair a FileInfo with either a status or an error message.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Melmevo.FileRoutines
{
    public static class Events
    {
        public class FileRoutinesUserState
        {
            public readonly FileInfo TheFile;
            public readonly string Status;

            public FileRoutinesUserState(FileInfo theFile, string status)
            {
                this.TheFile = theFile;
                this.Status = status;
            }

        }

        public class SaveCompleteEventArgs : EventArgs
        {
            public readonly FileInfo TheFile;
            public readonly string ErrorMessage;

            public SaveCompleteEventArgs(FileInfo theFile, string errorMessage)
            {
                this.TheFile = theFile;
                this.ErrorMessage = errorMessage;
            }
        }

        public static event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// The static constructor runs before Events is first used, for example when a handler
        /// subscribes to ProgressChanged, so the three sources are hooked up before any forwarding
        /// is needed.
        /// </summary>
        static Events()
        {
            MelmevoDataFile.MelmevoDataFile.ProgressChanged += FileRoutines_ProgressChanged;
            CanDataBase.ProgressChanged += FileRoutines_ProgressChanged;
            SplitFile.ProgressChanged += FileRoutines_ProgressChanged;
        }

        private static void FileRoutines_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // With no subscribers the null-conditional call does nothing.
            ProgressChanged?.Invoke(sender, e);
        }
    }
}
