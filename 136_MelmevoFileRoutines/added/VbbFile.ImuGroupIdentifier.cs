namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>The id of the channel group of the inertial sensor (IMU) records.</summary>
        public static int ImuGroupIdentifier = (int)RecordId.SerialImu;
    }
}
