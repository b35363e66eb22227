namespace Melmevo.WPF.Controls
{
    using System;
    using Microsoft.VisualStudio.OLE.Interop;

    /// <summary>
    /// This is a wrapper class for contacting with nested streams inside storage object.
    /// </summary>
    internal class Storage
    {
        /// <summary>
        /// Private field holds the storage object for us to interact with.
        /// </summary>
        private IStorage storage;

        /// <summary>
        /// Private field holds the enum data object that we'll use.
        /// </summary>
        private IEnumSTATSTG enumData;

        /// <summary>
        /// Initializes a new instance of the <see cref="Storage"/> class.
        /// </summary>
        /// <param name="storage">Storage object.</param>
        public Storage(IStorage storage)
        {
            // Wraps an IStorage so that nested storages and streams can be opened by name,
            // read-only.
            this.storage = storage;
        }

        /// <summary>
        /// Method for creating a new storage object.
        /// </summary>
        /// <param name="sName">The name of the storage to open.</param>
        /// <returns>An instance of the Storage object.</returns>
        public Storage OpenStorage(string sName)
        {
            IStorage newStorage = null;
            // The returned HRESULT is ignored. A missing or unopenable storage is detected by the
            // null out value, and null is returned.
            storage.OpenStorage(sName, null, StorageDocFile.STGM_READ, new IntPtr(0), 0, out newStorage);
            if (newStorage != null)
            {
                return new Storage(newStorage);
            }

            return null;
        }

        /// <summary>
        /// Method for creating the storage stream object.
        /// </summary>
        /// <param name="sName">The name of the stream.</param>
        /// <returns>The storage stream object.</returns>
        public StorageStream OpenStream(string sName)
        {
            IStream stream = null;
            // As with OpenStorage, failure shows up as a null stream and a null return rather than
            // an exception from this wrapper.
            storage.OpenStream(sName, new IntPtr(0), StorageDocFile.STGM_READ, 0, out stream);
            if (stream != null)
            {
                return new StorageStream(stream);
            }

            return null;
        }

        /// <summary>
        /// Method for starting the enumeration of data from the main storage.
        /// </summary>
        public void EnumStart()
        {
            // This must be called before EnumNext, which uses the enumerator stored here.
            storage.EnumElements(0, new IntPtr(0), 0, out this.enumData);
        }

        /// <summary>
        /// Method to move the enumerator on to the next item.
        /// </summary>
        /// <param name="sName">Returns the name of the current item.</param>
        /// <param name="sType">Returns the type of the current item.</param>
        public bool EnumNext(ref string sName, ref STGTY sType)
        {
            // Items are fetched one at a time into a single-element array.
            STATSTG[] stat = new STATSTG[1];
            uint fetched = 0;

            // Get the next item in the IEnumSTATSTG interface
            if (this.enumData.Next(1, stat, out fetched) != 0)
            {
                return false;
            }

            if (fetched != 1)
            {
                // When false is returned, sName and sType are left unchanged.
                return false;
            }

            // Send back the new data.
            sName = stat[0].pwcsName;
            sType = (STGTY)stat[0].type;
            return true;
        }
    }
}
