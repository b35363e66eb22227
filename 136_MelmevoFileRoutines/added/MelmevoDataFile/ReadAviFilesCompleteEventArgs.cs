using System;
using System.Collections.Generic;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// Result of MelmevoDataFile.ReadAviFiles: the log file read (null when it was missing) and the
    /// video file names it refers to.
    /// </summary>
    public class ReadAviFilesCompleteEventArgs : EventArgs
    {
        public ReadAviFilesCompleteEventArgs(string fileName, List<string> aviFileNames)
        {
            FileName = fileName;
            AviFileNames = aviFileNames;
        }

        public string FileName { get; }

        public List<string> AviFileNames { get; }
    }
}
