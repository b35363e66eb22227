using System.Collections.Generic;

namespace Melmevo.WPF.Video
{
    /// <summary>
    /// One video shown on a screen: its files in order and where each starts on the player's time
    /// line (NaN for a file with no start). A plain stand-in for the renderer's channel.
    /// </summary>
    public class VideoChannel
    {
        public VideoChannel()
        {
        }

        public VideoChannel(VideoScreen screen)
        {
            Screen = screen;
        }

        public VideoScreen Screen { get; }

        public IEnumerable<string> FileNames { get; set; }

        public IEnumerable<double> FilePositions { get; set; }

        public bool IsPlaying { get; private set; }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
        }
    }
}
