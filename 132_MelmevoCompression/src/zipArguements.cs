/*
 * Holds input, output, password and a delete flag, set once by the constructor and readable only
 * within the assembly.
 */
namespace Melmevo.Compression
{
    internal class zipArguements
    {
        /// <summary>
        /// Readonly fields, so an instance never changes after construction.
        /// </summary>
        internal readonly string input;
        internal readonly string output;
        internal readonly string password;
        internal readonly bool deleteFile;
        
        public zipArguements(string input, string output, string password, bool deleteFile)
        {
            this.input = input;
            this.output = output;
            this.password = password;
            this.deleteFile = deleteFile;
        }
    }
}
