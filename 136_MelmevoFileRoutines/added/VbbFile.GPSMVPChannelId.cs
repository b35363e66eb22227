namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>
        /// Ids of channels of the GNSS group in a .vbb file (group number in the high byte, the
        /// channel's place in the group in the low byte).
        /// </summary>
        public enum GPSMVPChannelId : ushort
        {
            KalmanFilterStatus = 0x0116
        }
    }
}
