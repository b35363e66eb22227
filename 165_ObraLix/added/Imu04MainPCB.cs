namespace ObraLix
{
    /// <summary>
    /// The main boards an IMU04 may be fitted with, offered when its identity is set; the values
    /// are flags of the sub-types that take them.
    /// </summary>
    internal enum Imu04MainPCB : ushort
    {
        Rtk
    }
}
