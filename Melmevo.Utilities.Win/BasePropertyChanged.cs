namespace Melmevo.Utilities.Win
{
    /// <summary>
    /// Base class of the Windows view models that tell bindings when one of their properties
    /// changes: the same notifications as <see cref="Melmevo.Utilities.BasePropertyChanged"/>.
    /// </summary>
    public class BasePropertyChanged : Melmevo.Utilities.BasePropertyChanged
    {
    }
}
