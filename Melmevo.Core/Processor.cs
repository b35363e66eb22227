namespace Melmevo.Core
{
    /// <summary>
    /// The processor family of a module; an upgrade file's image is laid out, sized and
    /// checksummed for it.
    /// </summary>
    public enum Processor
    {
        /// <summary>A module whose processor the catalogue does not name.</summary>
        Unknown,
        HC11,
        HC11LV,
        SH2,
        MCF,
        MCB,
        Arm,
    }
}
