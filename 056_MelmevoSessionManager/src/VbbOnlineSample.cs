/*
 * Holds one live VBox sample and appends its CAN channels after the base is built; ChannelsRecord
 * treats these samples as mixed group records.
 */
using System.Collections.Generic;

using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.SessionManager
{
    public class VbbOnlineSample : Sample
    {
        public VbbOnlineSample(VBoxData vboxData, VBoxChannel availableStandardChannels, List<VbbMelmevoChannel> canData) :
            base(vboxData, canData: null, availableStandardChannels: availableStandardChannels)
        {
            // Channels are added in list order; a null canData list throws here.
            canData.ForEach(c => CanChannels.Channels.Add(c));
        }
    }
}
