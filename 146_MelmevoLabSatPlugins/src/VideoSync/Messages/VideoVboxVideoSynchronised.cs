using Melmevo.LabSat.Plugins.Messages;

namespace Melmevo.LabSat.Plugins.VideoSync.Messages
{
    /// <summary>
    /// A message notifying other players that the video has been synchronised to a given time
    /// or that it needs synchronising to video time.
    /// </summary>
    public class VideoVboxVideoSynchronised : Message
    {
        /// <summary>
        /// The elapsed time is stored as given, and nothing here checks its range.
        /// </summary>
        public VideoVboxVideoSynchronised(double elapsedTime)
        {
            ElapsedTime = elapsedTime;
        }

        public double ElapsedTime { get; set; }
    }
}
