using System.Threading;
using Melmevo.Core.MindTouch;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// An offline help content update found in the update catalogue.
    /// </summary>
    public class OfflineHelpContentInstallationEntity
    {
        /// <summary>Gets whether this entry has been looked at for download.</summary>
        public bool CheckedForDownload { get; private set; }

        /// <summary>
        /// Marks the entry as looked at and calls back on a worker thread. The catalogue lists no
        /// download address for help content, so there is no file to fetch.
        /// </summary>
        public void DownloadFileAsynch(MindTouchHelper.DownloadFileCallback callback)
        {
            CheckedForDownload = true;
            ThreadPool.QueueUserWorkItem(_ => callback?.Invoke());
        }
    }
}
