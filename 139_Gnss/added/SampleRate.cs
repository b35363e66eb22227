/// <summary>
/// The data format the LabSat 2 RT plays (ConfigWriter.DataFormat): both channels, or one channel at one or
/// two bits.
/// </summary>
internal enum SampleRate
{
    DualChannel,
    Channel1,
    Channel1TwoBit,
    Channel2,
    Channel2TwoBit,
}
