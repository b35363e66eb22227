namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Represents the settings for generating a CSV file output.
    /// </summary>
    /// <remarks>This class encapsulates various options related to the generation of CSV file output and the
    /// information to be included in this file..</remarks>
    public class CSVFileOutputParameters : OutputParameters
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="CSVFileOutputParameters"/> for the specified
        /// <paramref name="scenario"/>.
        /// </summary>
        /// <param name="scenario">The <see cref="Scenario"/> instance with which this instance will be associated.</param>
        public CSVFileOutputParameters(Scenario scenario)
            : base(scenario)
        { }

        /// <summary>
        /// Initialises a new instance of the <see cref="CSVFileOutputParameters"/> class which will be a
        /// clone of the passed <paramref name="copy"/> object.
        /// </summary>
        /// <param name="copy">The instance of <see cref="CSVFileOutputParameters"/> to be copied.</param>
        public CSVFileOutputParameters(CSVFileOutputParameters copy)
            : base(copy)
        { }
    }
}
