namespace Melmevo.Core.Interfaces
{
    /// <summary>
    /// Reports the file and time (ms) a video player is at; -1 means back at the start.
    /// moveHandled is true when the player moved itself there (a frame step back or forward).
    /// </summary>
    public delegate void VideoPositionChangedDelegate(object sender, string file, long time, bool moveHandled);
}
