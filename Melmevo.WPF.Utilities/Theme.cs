namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// A colour theme a control can be given.
    /// </summary>
    public enum Theme
    {
    }
}
