using Melmevo.FileRoutines;
using Melmevo.LabSat.Plugins.Messages;
using static Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile;

namespace Melmevo.LabSat.Plugins.VideoSync.Messages
{
    /// <summary>
    /// A message to notify that a Log File has been loaded by the VideoSyncPlugin.
    /// This notifies any subscribers that the video sync time can now be used and other
    /// players should set their time accordingly.
    /// </summary>
    public class VideoVboxLogFileLoaded : Message
    {
        /// <summary>
        /// A null log file means the loaded log was cleared, as sent when a scenario loads.
        /// </summary>
        public VideoVboxLogFileLoaded(ParsedData logFile)
        {
            LogFile = logFile;
        }

        public ParsedData LogFile { get; set; }
    }
}
