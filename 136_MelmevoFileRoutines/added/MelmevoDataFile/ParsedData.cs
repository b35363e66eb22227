using System.IO;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// One loaded data file: the standard and CAN channels read from it (Data), the channels worked
    /// out from them (CalculatedData) and the header information (Details).
    /// </summary>
    public partial class ParsedData
    {
        public ParsedData()
        {
            Data = new File.Data();
            Details = new File.Details();
        }

        public File.Data Data { get; set; }

        public CalculatedDataSet CalculatedData { get; set; }

        public File.Details Details { get; set; }

        /// <summary>The file itself when it is a VBB file (null for VBO files).</summary>
        public VbbFile VbbFile { get; set; }

        /// <summary>
        /// Reader left open on the data section of a lazily loaded file; closed on dispose.
        /// </summary>
        internal StreamReader lazyLoadDataReader;
    }
}
