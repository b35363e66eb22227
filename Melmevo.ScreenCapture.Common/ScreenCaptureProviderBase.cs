using System;
using System.Windows.Forms;

namespace Melmevo.ScreenCapture.Common
{
    /// <summary>
    /// A screen recorder: records the target screen at the capture resolution, frame rate and
    /// quality set, into the file output path. An implementation is exported through MEF as this
    /// type; the base keeps the settings and the state, the implementation does the recording.
    /// </summary>
    public abstract class ScreenCaptureProviderBase
    {
        private int quality = 75;
        private int framesPerSecond = 10;

        /// <summary>The encoding quality, 1 to 100.</summary>
        public int Quality
        {
            get => quality;
            set => quality = Math.Min(100, Math.Max(1, value));
        }

        public int FramesPerSecond
        {
            get => framesPerSecond;
            set => framesPerSecond = Math.Max(1, value);
        }

        /// <summary>The folder (or file) the recordings are written to.</summary>
        public string FileOutputPath { get; set; }

        public Screen TargetScreen { get; set; }

        /// <summary>Width and height of the recording in pixels.</summary>
        public ValueTuple<int, int> CaptureResolution { get; set; }

        public ScreenRecorderState CurrentState { get; protected set; } = ScreenRecorderState.Stopped;

        /// <summary>True when the recorder's encoding engine is installed (the extension can record).</summary>
        public abstract bool HasEngine { get; }

        /// <summary>Starts recording into a file of the given name (an empty name: one the recorder makes).</summary>
        public abstract void StartRecording(string fileName);

        public abstract void StopRecording();

        public abstract void PauseRecording();

        public abstract void ResumeRecording();
    }
}
