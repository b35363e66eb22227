// Stand-in for Vlc.DotNet.Wpf (not served): the Windows Forms player surface. It decodes and draws
// nothing; it keeps the play state, time and options and raises the player events, so the
// controls around it run.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Vlc.DotNet.Core;

namespace Vlc.DotNet.Wpf
{
    public class VlcMediaPlayerSurface : Control, ISupportInitialize
    {
        private long time;

        public event EventHandler<VlcMediaPlayerPlayingEventArgs> Playing;
        public event EventHandler<VlcMediaPlayerPausedEventArgs> Paused;
        public event EventHandler<VlcMediaPlayerStoppedEventArgs> Stopped;
        public event EventHandler<VlcMediaPlayerTimeChangedEventArgs> TimeChanged;

        public DirectoryInfo VlcLibDirectory { get; set; }

        public string[] VlcMediaplayerOptions { get; set; }

        public bool IsPlaying { get; private set; }

        /// <summary>Length of the loaded media in ms; -1 while none is loaded or it is unknown.</summary>
        public long Length { get; private set; } = -1;

        public float Position { get; set; }

        public float Rate { get; set; } = 1f;

        public VideoSettings Video { get; } = new VideoSettings();

        public FileInfo Media { get; private set; }

        public long Time
        {
            get => time;
            set
            {
                time = value;
                TimeChanged?.Invoke(this, new VlcMediaPlayerTimeChangedEventArgs(value));
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Play()
        {
            if (Media == null)
            {
                return;
            }
            IsPlaying = true;
            Playing?.Invoke(this, new VlcMediaPlayerPlayingEventArgs());
        }

        public void Play(FileInfo file, params string[] options)
        {
            Media = file;
            time = 0;
            Position = 0;
            Play();
        }

        public void Pause()
        {
            if (!IsPlaying)
            {
                return;
            }
            IsPlaying = false;
            Paused?.Invoke(this, new VlcMediaPlayerPausedEventArgs());
        }

        public void Stop()
        {
            IsPlaying = false;
            Media = null;
            Length = -1;
            Stopped?.Invoke(this, new VlcMediaPlayerStoppedEventArgs());
        }
    }

    public class VideoSettings
    {
        public MarqueeSettings Marquee { get; } = new MarqueeSettings();
    }

    public class MarqueeSettings
    {
        public string Text { get; set; } = string.Empty;

        public bool Enabled { get; set; }
    }
}
