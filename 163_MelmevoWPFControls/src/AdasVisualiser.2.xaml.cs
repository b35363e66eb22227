namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Diagram is zero, so it is the enum's default value.
    /// </summary>
    public enum AdasVisualiserTabItem
    {
        Diagram,
        LiveData
    }
}
