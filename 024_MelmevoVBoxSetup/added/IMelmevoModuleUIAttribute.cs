namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Metadata of an exported module view (a Control): the unit type codes it shows, coded as in
    /// <see cref="IMelmevoModuleAttribute"/>.
    /// </summary>
    public interface IMelmevoModuleUIAttribute
    {
        short[] UnitType { get; }
    }
}
