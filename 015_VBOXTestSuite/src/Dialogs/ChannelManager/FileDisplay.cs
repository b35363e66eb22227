namespace VBOXTestSuite.Dialogs.ChannelManager
{
    /// <summary>
    /// Class for using when filling collections etc. to hold information about files
    /// </summary>
    public class FileDisplay
    {
        #region Private members
        /// <summary>
        /// File name
        /// </summary>
        private string fileName;

        /// <summary>
        /// File full path
        /// </summary>
        private string fileFullPath;
        #endregion Private members
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FileDisplay"/> class. Create information object on a file - stripped out filename and full path.
        /// </summary>
        /// <param name="fullFilePath">Full path of file in question.</param>
        public FileDisplay(string fullFilePath)
        {
            // The path is kept as given, so a null or empty path is stored unchanged.
            fileFullPath = fullFilePath;

            // Only a non-empty path is split; otherwise fileName stays null, and so do FileName
            // and ToString.
            if (!string.IsNullOrEmpty(fileFullPath))
            {
                // Takes the text after the last directory separator, e.g. "C:\logs\run1.vbo" gives
                // "run1.vbo".
                fileName = System.IO.Path.GetFileName(fullFilePath);
            }
        }
        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Gets filename of file
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// Gets full file path of file
        /// </summary>
        public string FileFullPath
        {
            get
            {
                return fileFullPath;
            }
        }
        #endregion Public Properties

        #region Overrides
        /// <summary>
        /// Returns filename
        /// </summary>
        /// <returns>filename</returns>
        public override string ToString()
        {
            // List controls show this text, so items show the bare name rather than the full path.
            return fileName;
        }
        #endregion Overrides
    }
}
