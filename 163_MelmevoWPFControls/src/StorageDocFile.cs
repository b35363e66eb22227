namespace Melmevo.WPF.Controls
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.VisualStudio.OLE.Interop;

    /// <summary>
    /// Microsoft VS compound document file management wrapper class.
    /// </summary>
    internal static class StorageDocFile
    {
        /// <summary>
        /// Private constant for indicating a successful call into an unmanaged operation.
        /// </summary>
        public const int S_OK = 0;

        /// <summary>
        /// Private constant for indicating nothing is to happen on a storage\stream creation operation.
        /// </summary>
        public const int STGM_READ = 0;

        /// <summary>
        /// Open a specific compound file.
        /// </summary>
        /// <param name="sName">The name of the compound file.</param>
        /// <returns>A new storage object instance if the file name was valid; otherwise returns null.</returns>
        public static Storage Open(string sName)
        {
            // Any COM failure, including a missing or invalid file, is swallowed, and the method
            // returns null.
            try
            {
                // Opens the file through the ITStorage COM class rather than through a System.IO
                // file API.
                ITStorage t = (ITStorage)new ITStorageCoClass();
                // STGM_READ is zero, so the file is opened read-only.
                IStorage s = t.StgOpenStorage(sName, new IntPtr(0), STGM_READ, new IntPtr(0), 0);

                if (s != null)
                {
                    return new Storage(s);
                }
            }
            catch 
            {
            }

            return null;
        }
    };
}
