using System.Collections.Generic;
using System.Diagnostics;

namespace Melmevo.WPF.Video
{
    /// <summary>
    /// Plays its channels together from one position in seconds. A plain stand-in for the
    /// renderer: nothing is decoded or drawn; the position runs on with the clock while playing.
    /// </summary>
    public class VideoPlayer
    {
        private readonly List<VideoChannel> channels = new List<VideoChannel>();
        private readonly Stopwatch clock = new Stopwatch();
        private double startPosition;

        public VideoPlayer(bool synchroniseChannels)
        {
            SynchroniseChannels = synchroniseChannels;
        }

        public bool SynchroniseChannels { get; }

        public bool IsPlaying { get; private set; }

        public double Position
        {
            get { return startPosition + clock.Elapsed.TotalSeconds; }
            set
            {
                startPosition = value;
                if (IsPlaying) clock.Restart(); else clock.Reset();
            }
        }

        public void AddChannel(VideoChannel channel)
        {
            channels.Add(channel);
            if (IsPlaying) channel.Play();
        }

        public void CloseChannel(VideoChannel channel)
        {
            channel.Stop();
            channels.Remove(channel);
        }

        public void Play()
        {
            IsPlaying = true;
            clock.Start();
            foreach (var channel in channels) channel.Play();
        }

        public void Stop()
        {
            IsPlaying = false;
            clock.Stop();
            foreach (var channel in channels) channel.Stop();
        }
    }
}
