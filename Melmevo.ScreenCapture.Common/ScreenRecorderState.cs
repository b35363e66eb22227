namespace Melmevo.ScreenCapture.Common
{
    /// <summary>The state of a screen recorder.</summary>
    public enum ScreenRecorderState
    {
        Stopped,
        Recording,
        Paused,
        Failed,
    }
}
