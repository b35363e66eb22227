namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// Saving details for saving a run or range of a run as a vbo file
    /// </summary>
    public class RunsAsVboFileSaveParameter
    {
        /// <summary>
        /// Values are stored exactly as given, with no check that the start time comes before the
        /// end time.
        /// </summary>
        private string fileName;
        private string sessionKey;
        private double startTime;
        private double endTime;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="sessionKey"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        public RunsAsVboFileSaveParameter(string fileName, string sessionKey, double startTime, double endTime)
        {
            // The file name must already be chosen. This class does not add the .vbo extension.
            this.fileName = fileName;
            this.sessionKey = sessionKey;
            this.startTime = startTime;
            this.endTime = endTime;
        }

        /// <summary>
        /// File name to save as
        /// </summary>
        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// Session key by which to locate the run to save
        /// </summary>
        public string SessionKey
        {
            get { return sessionKey; }
        }

        /// <summary>
        /// Start time of the range of the run to save
        /// </summary>
        public double StartTime
        {
            get { return startTime; }
        }

        /// <summary>
        /// EndTime of the range of the run to save
        /// </summary>
        public double EndTime
        {
            get { return endTime; }
        }
    }
}
