using System;
using System.Collections.Generic;

namespace Melmevo.Core.Interfaces
{
    /// <summary>
    /// A video player control loaded from the 32- or 64-bit VLC support assembly.
    /// </summary>
    public interface IVlcPlayer : IDisposable
    {
        event VideoPositionChangedDelegate PositionChanged;
        event EventHandler EndOfVideoReached;
        event EventHandler MouseDown;
        event EventHandler MouseUp;
        event EventHandler MouseMove;
        event EventHandler DragOver;
        event EventHandler DragDrop;
        event EventHandler DragEnter;
        event EventHandler DragLeave;

        bool? GPUAccelerated { get; set; }
        string InstallationPath { get; set; }
        string File { get; set; }
        List<string> FileList { get; set; }
        double TimeInMilliSeconds { get; set; }
        bool VideoLoaded { get; }
        bool IsPlaying { get; }
        bool IsPaused { get; }

        void Play();
        void Pause();
        void Stop();
        void MoveFront(double timeInMs);
        void MoveBack(double timeInMs);
    }
}
