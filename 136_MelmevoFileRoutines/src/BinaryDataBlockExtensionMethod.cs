namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Binary Data Block Extension Methods
    /// </summary>
    public static class BinaryDataBlockExtensionMethod  
    {
        /// <summary>
        /// Get Binary Data Block extension.
        /// </summary>
        /// <param name="this">DataBlock.</param>
        /// <returns>Data block.</returns>
        public static byte[] GetData(this (long, string, int) @this)  
        { 
            // Every caller gets null, whatever tuple is passed, so callers must handle a null
            // array.
            return null; 
        }
    }
}
