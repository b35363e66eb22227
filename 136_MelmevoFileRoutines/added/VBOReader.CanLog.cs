namespace Melmevo.FileRoutines
{
    public partial class VBOReader
    {
        /// <summary>
        /// A reader that loads the CAN channels of the file with the rest; this reader always reads
        /// them, so enableCanLog asks for what it does anyway.
        /// </summary>
        public VBOReader(string VboFilename, bool enableCanLog, bool LazyLoad = true) : this(VboFilename, LazyLoad)
        {
        }
    }
}
