namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The default CAN identifiers of the unit's CAN output messages that the GPS engine switches
    /// off with the engine options. The sources give no numbers for them; they are chosen among
    /// the identifiers the module bases name as later additions (0x313, 0x314, 0x322, 0x323;
    /// README).
    /// </summary>
    public enum CanIdentifier : uint
    {
        GNSSSensor = 0x313,
        GPS2SPS = 0x314,
        Ny_Gsr = 0x322,
        VBoxTimedSlipAngle = 0x323,
    }
}
