using Melmevo.DataSource;

namespace Melmevo.SetupApi
{
    internal partial class CommsRoutines
    {
        /// <summary>
        /// Waits until the whole $NEWCAN body has arrived (4 bytes per CAN channel and the
        /// checksum). A message that passes the checksum fills the CAN channels, big-endian
        /// floats after the 13 header bytes, into ParsedData behind the channelsCount entries that
        /// come from the telemetry, and raises SampleEvent with the sample: the CAN message ends
        /// each sample. Header search resumes next either way; failures only increment CrcError.
        /// </summary>
        private void WaitForNewCanData(System.Collections.Generic.List<byte> data, uint availableCanChannels, uint channelsCount)
        {
            if (RxCount >= LengthOfMessage)
            {
                if (VerifyCheckSum(LengthOfMessage))
                {
                    if (availableCanChannels == ExpectedCanChannels && ParsedData != null)
                    {
                        int readIndex = 13;
                        for (uint i = 0; i < ExpectedCanChannelsCount && channelsCount + i < ParsedData.Length; i++)
                        {
                            Union value = new Union { temp = ReadFromMessage(data, ref readIndex, 4) };
                            ParsedData[channelsCount + i] = value.data;
                        }
                        SampleEvent?.Invoke(this, new SampleEventArgs(VboxChannelData, ParsedData));
                    }
                }
                else
                {
                    CrcError++;
                }
                HeaderFound = Header.None;
            }
        }
    }
}
