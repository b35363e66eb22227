namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Marks the view model of a window that carries a ribbon (the VBOX Test Suite's host window);
    /// no caller reaches a member through it.
    /// </summary>
    public interface IRibbonWindowViewModel
    {
    }
}
