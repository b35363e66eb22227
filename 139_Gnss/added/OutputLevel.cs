/// <summary>
/// The latency setting written into the LabSat 2 RT's control register (DeviceSession.Configure): normal
/// buffering or the low-latency output.
/// </summary>
internal enum OutputLevel
{
    Normal,
    Low,
}
