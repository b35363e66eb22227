using System.Collections.Generic;
using System.IO;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// A logging session around a long exchange with the unit (the VBOX 4 module's settings write
    /// and module scan, 091): the notes added while it runs (ExtraInfo, at most the number given)
    /// and the last request are written to the session's file when it stops.
    /// </summary>
    public partial class LogOnError
    {
        private string sessionFileName;
        private int maximumLines;

        /// <summary>True while a session runs.</summary>
        public bool IsLogging { get; private set; }

        public void StartLogging(string fileName, int maximumLines = 0x100)
        {
            this.sessionFileName = fileName;
            this.maximumLines = maximumLines;
            this.ExtraInfo.Clear();
            this.IsLogging = true;
        }

        /// <summary>Ends the session, writing its notes to its file when asked.</summary>
        public void StopLogging(bool writeToFile)
        {
            if (this.IsLogging && writeToFile && !string.IsNullOrEmpty(this.sessionFileName))
            {
                var lines = new List<string>();
                if (!string.IsNullOrEmpty(this.TxCmd))
                {
                    lines.Add(this.TxCmd);
                }

                lines.AddRange(this.ExtraInfo.Count > this.maximumLines ? this.ExtraInfo.GetRange(this.ExtraInfo.Count - this.maximumLines, this.maximumLines) : this.ExtraInfo);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.sessionFileName)));
                File.WriteAllLines(this.sessionFileName, lines);
            }

            this.IsLogging = false;
        }
    }
}
