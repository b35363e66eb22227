namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interface for implementing a digital display Dashboard control.
    /// </summary>
    public interface IDigitalDisplay
    {
    }
}
