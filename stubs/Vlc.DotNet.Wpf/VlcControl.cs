// Stand-in for Vlc.DotNet.Wpf (not served): the WPF element that hosts the player surface.
using System;
using System.Windows.Controls;

namespace Vlc.DotNet.Wpf
{
    public class VlcControl : ContentControl, IDisposable
    {
        public VlcControl()
        {
            MediaPlayer = new VlcMediaPlayerSurface();
        }

        public VlcMediaPlayerSurface MediaPlayer { get; }

        public void Dispose()
        {
            MediaPlayer.Dispose();
        }
    }
}
