namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Interface that provides the <see cref="OutputFilePath"/>.
    /// </summary>
    public interface IFileOutput
    {
        /// <summary>
        /// The file path of the file output.
        /// </summary>
        public string OutputFilePath { get;  }

    }
}
