using System;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// Raised when a data file load ends; ParsedData is null for a cancelled or failed load.
    /// </summary>
    public class LoadCompleteEventArgs : EventArgs
    {
        public LoadCompleteEventArgs(ParsedData parsedData)
        {
            ParsedData = parsedData;
        }

        public ParsedData ParsedData { get; }
    }
}
