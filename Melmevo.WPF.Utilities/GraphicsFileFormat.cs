namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Image file formats an element can be saved in.
    /// </summary>
    public enum GraphicsFileFormat
    {
        PNG,
        BMP,
        GIF,
        JPG,
        TIF,
    }
}
