/*
 * Builds one module object for a CAN hub that appears on the API as two VCI records, merging their
 * channels into one list. Channels come first from canHubVci1, then from every record in
 * apiModules with unit type 0x2300 and serial number CanHubVci2SerialNumber. The last such record
 * is kept as CanHubVci2, which stays default when none matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Core;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Utilities;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    public class VBoxApiCanHubModule : DefaultVBoxApiModule
    {
        private const ushort CanHubUnitType = 0x2300;
        private const int CanHubChannelsPerModule = 16;

        public readonly RecordId CanHubVci2;

        public VBoxApiCanHubModule(IVBoxApi vboxApi, int canHubSerialNumber, Version canHubVersion, KeyValuePair<RecordId, (ApiProtocol.ResponseCode code, ushort unitType, int serialNumber, Version version, byte group)> canHubVci1, IDictionary<RecordId, (ApiProtocol.ResponseCode code, ushort unitType, int serialNumber, Version version, byte group)> apiModules)
            : base(vboxApi, canHubVci1.Key, canHubVci1.Value.unitType, canHubSerialNumber, canHubVersion, canHubVci1.Value.code)
        {
            List<VBoxApiChannelBase> channels = new List<VBoxApiChannelBase>();

            // The unit type's high byte is passed to CreateChannels; e.g. 0x2300 becomes 0x23.
            channels.AddRange(CreateChannels(canHubVci1.Key, (byte)(canHubVci1.Value.unitType >> 8), false));

            //Look for CAN hub VCI2.
            foreach (var apiModule in apiModules.Where(m => m.Value.unitType == CanHubUnitType && m.Value.serialNumber == CanHubVci2SerialNumber))
            {
                CanHubVci2 = apiModule.Key;
                channels.AddRange(CreateChannels(apiModule.Key, (byte)(apiModule.Value.unitType >> 8), false));
            }

            // With no channels at all, Channels and PairedChannels are not assigned here.
            if (channels.Count > 0)
            {
                //Deal with the Group Ids.
                if (channels.Count > CanHubChannelsPerModule)
                {
                    // Entries after the sixteenth in list order get 16 added to their Index; with
                    // sixteen channels from the first record, index 3 of the second becomes 19.
                    channels.Skip(CanHubChannelsPerModule).ForEach(c => c.Index += CanHubChannelsPerModule);
                }
                Channels = new ObservableCollection<VBoxApiChannelBase>(channels);
                PairedChannels = new ObservableCollection<VBoxApiChannelPair>(CreatePairedChannels(Channels.ToArray(), false));
            }
        }
    }
}
