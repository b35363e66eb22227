// Stand-in for Vlc.DotNet.Core (not served): the media player event arguments the video players handle.
using System;

namespace Vlc.DotNet.Core
{
    public class VlcMediaPlayerPlayingEventArgs : EventArgs
    {
    }

    public class VlcMediaPlayerPausedEventArgs : EventArgs
    {
    }

    public class VlcMediaPlayerStoppedEventArgs : EventArgs
    {
    }

    public class VlcMediaPlayerTimeChangedEventArgs : EventArgs
    {
        public VlcMediaPlayerTimeChangedEventArgs(long newTime)
        {
            NewTime = newTime;
        }

        public long NewTime { get; }
    }
}
