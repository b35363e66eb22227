namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// Ids of the GNSS channels of a .vbb file that a line survey reads (group number in the high
    /// byte, the channel's place in the group in the low byte, as <see cref="VbbFile.GPSMVPChannelId"/>).
    /// The sources give no places for these channels; they are chosen (README).
    /// </summary>
    public enum VbbChannelId : ushort
    {
        Latitude = 0x0102,
        Longitude = 0x0103,
        GpsSpeedModel = 0x0104,
        GpsHeading = 0x0105,
        AntennaRangeFromCGImperial = 0x0120,
    }
}
