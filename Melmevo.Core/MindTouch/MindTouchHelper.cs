namespace Melmevo.Core.MindTouch
{
    /// <summary>
    /// Support for the online help (wiki) content.
    /// </summary>
    public static class MindTouchHelper
    {
        /// <summary>Called when a help content download has finished.</summary>
        public delegate void DownloadFileCallback();
    }
}
