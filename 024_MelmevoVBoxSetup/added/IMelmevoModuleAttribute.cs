namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Metadata of an exported <see cref="IMelmevoModule"/>: each code is the unit type in the high
    /// byte and the sub type in the low byte; a low byte 0xAA (or the type's default sub type) marks
    /// the module used when no better match is found.
    /// </summary>
    public interface IMelmevoModuleAttribute
    {
        short[] UnitType { get; }
    }
}
