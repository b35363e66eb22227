namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile;
    using Melmevo.FileRoutines.MelmevoDataFile.File;

    /// <summary>
    /// Wrapper for all the save asynch parameters.
    /// </summary>
    [CLSCompliant(false)]
    public class SaveAsynchParameter
    {
        /// <summary>
        /// The modified detials
        /// </summary>
        private readonly Details modifiedDetails;

        /// <summary>
        /// The modified samples
        /// </summary>
        private readonly IEnumerable<Sample> modifiedSamples;

        /// <summary>
        /// The parsed data
        /// </summary>
        private readonly ParsedData originalData;

        /// <summary>
        /// The output file name
        /// </summary>
        private string outputFileName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveAsynchParameter" /> class.
        /// </summary>
        /// <param name="originaldata">The originaldata.</param>
        /// <param name="outputfilename">The outputfilename.</param>
        /// <param name="modifieddetails">The modifieddetails.</param>
        /// <param name="modifiedsamples">The modifiedsamples.</param>
        public SaveAsynchParameter(
            ParsedData originaldata,
            string outputfilename,
            Details modifieddetails,
            IEnumerable<Sample> modifiedsamples)
        {
            // Every value is kept exactly as passed, with no null checks and no copying.
            // modifiedSamples stays an IEnumerable, so a deferred query runs again for each
            // consumer that enumerates it, and changes to its source show up at that point.
            this.originalData = originaldata;
            // The output name is stored as given; no path checks are made here.
            this.outputFileName = outputfilename;
            this.modifiedDetails = modifieddetails;
            this.modifiedSamples = modifiedsamples;
        }

        /// <summary>
        /// Gets the modified details.
        /// </summary>
        /// <value>
        /// The modified details.
        /// </value>
        public Details ModifiedDetails => this.modifiedDetails;

        /// <summary>
        /// Gets the modified samples.
        /// </summary>
        /// <value>
        /// The modified samples.
        /// </value>
        public IEnumerable<Sample> ModifiedSamples => this.modifiedSamples;

        /// <summary>
        /// Gets the original data.
        /// </summary>
        /// <value>
        /// The original data.
        /// </value>
        public ParsedData OriginalData => this.originalData;

        /// <summary>
        /// Gets the name of the output file.
        /// </summary>
        /// <value>
        /// The name of the output file.
        /// </value>
        public string OutputFileName => this.outputFileName;
    }
}
