/*
 * Exposes the video-index lookups of VideoSupportingSessionService as extension methods on
 * IVideoSupportingSession.
 */
namespace Melmevo.SessionManager
{
    public static class IVideoSupportingSessionExtension
    {
        /// <summary>
        /// Created once when the class is first used and shared by every session passed to these
        /// methods.
        /// </summary>
        private static VideoSupportingSessionService videoService = new VideoSupportingSessionService();

        /// <summary>
        /// The service fills both channels through the out parameters, using the AVI file base name
        /// and extension.
        /// </summary>
        public static void GetAVIIndexChannel(this IVideoSupportingSession session, string aviFileBase, string aviFileExtension, out DataSource.MelmevoChannel aviIndexChannel, out DataSource.MelmevoChannel aviSyncTimeChannel)
        {
            videoService.GetAVIIndexChannel(session, aviFileBase, aviFileExtension, out aviIndexChannel, out aviSyncTimeChannel);
        }

        public static string GetFileNameFromAVIIndex(this IVideoSupportingSession session, DataSource.MelmevoChannel aviIndexChannel, double aviIndex)
        {
            return videoService.GetFileNameFromAVIIndex(session, aviIndexChannel, aviIndex);
        }


    }
}
