namespace Melmevo.Core.Interfaces
{
    /// <summary>
    /// Reports the file and time (ms) a video player is at; -1 means back at the start.
    /// videoSteppingBackOrFront is true when the move came from a frame step.
    /// </summary>
    public delegate void VideoPositionChangedDelegate(object sender, string file, long time, bool videoSteppingBackOrFront);
}
