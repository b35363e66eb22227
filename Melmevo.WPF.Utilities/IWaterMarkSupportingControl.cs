namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Marks an input control that shows a watermark text while it is empty.
    /// </summary>
    public interface IWaterMarkSupportingControl
    {
    }
}
