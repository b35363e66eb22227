using System;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Exception thrown where no data is present in a specified file.
    /// </summary>
    public class NoDataInFileException : Exception
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="NoDataInFileException"/> class.
        /// </summary>
        /// <param name="filePath">The path of the file.</param>
        public NoDataInFileException(string filePath)
        {
            // Kept so a handler can report which recording was empty without parsing the exception
            // message.
            FilePath = filePath;
        }

        /// <summary>
        /// Gets the path to the file with not data.
        /// </summary>
        public string FilePath { get; }
    }
}
