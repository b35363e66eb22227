namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Which VBOX 3i firmware generation a unit check applies to.
    /// </summary>
    public enum Vb3iFirmware
    {
        Unspecified,
        PreV3,
        V3,
    }
}
