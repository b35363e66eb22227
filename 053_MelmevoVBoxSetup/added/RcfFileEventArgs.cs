using System;
using System.IO;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Result of saving the settings to an RCF file: how it went and the file written.
    /// </summary>
    public partial class RcfFileEventArgs : EventArgs
    {
        public RcfFileEventArgs(RcfFileStatus status, FileInfo theFile)
        {
            Status = status;
            TheFile = theFile;
        }

        public RcfFileStatus Status { get; }

        public FileInfo TheFile { get; }

        /// <summary>True when only the ADAS settings were written (the ADAS settings file).</summary>
        public bool SaveAdasSettingsOnly { get; internal set; }
    }
}
