namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The unit types of the external modules an RCF file names: a CAN hub is type 0x23 (as
    /// <see cref="RcfFile.IsCanHubVci2"/> and the API CAN hub module take it).
    /// </summary>
    public enum ExternalModuleSelector : short
    {
        CanHub = 0x23,
    }

    /// <summary>
    /// The sub types of a CAN hub's records in an RCF file: the record of its input ports (chosen: 1).
    /// </summary>
    public enum CanHubInType : byte
    {
        CanHubIn = 1,
    }
}
