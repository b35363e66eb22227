namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol;
    using Melmevo.FileRoutines;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

    /// <summary>
    /// The summary of the unit's external modules, which the module's files show and none of them
    /// holds: written after the VBOX 3i module's (050, ViewModel.ModuleSummaryAndPreview.cs) on the VBOX 4's module list.
    /// </summary>
    public partial class ViewModel
    {
        /// <summary>
        /// With isActive, the external modules found (DSP03s counted by serial number group, the
        /// serial IMU by name); else the ones the unit lists as not there for this hardware that
        /// have a visible channel, and the CAN Hub's VCIs that cannot be reached.
        /// </summary>
        private string GetExternalModuleSummary(bool isActive = true)
        {
            var statusSummary = "";
            var modulesNotFound = new List<string>();
            var modulesNotFoundCanHubVci = new List<string>();
            var canHubSerialNumber = this.GetCanHubSerialNumber();
            bool canHubPresent = canHubSerialNumber != null;
            var dsp03SerialNumberChannelPairCounts = new Dictionary<Tuple<int, RecordId>, int>();

            foreach (var module in this.apiModules.Where(m =>
                    (!this.IsMfdTouch(m) && (!isActive || !this.IsCanHubModule(canHubSerialNumber, m.Value.UnitType, m.Value.SerialNumber, true)))
                    && (m.Key.IsExternalModule() || m.Key == RecordId.SerialIMU || (canHubPresent && m.Key == RecordId.VCI1 && !isActive))))
            {
                if (isActive)
                {
                    // The CAN Hub's VCI entries (99991, 99992) are not counted here.
                    if (module.Value.SerialNumber != 99991 && module.Value.SerialNumber != 99992 && module.Value.ApiCode == ResponseCode.Ok)
                    {
                        // Modules are grouped by serial number with the low byte masked off, and
                        // record id.
                        var key = new Tuple<int, RecordId>(module.Value.SerialNumber & 0xFF00, module.Key);
                        dsp03SerialNumberChannelPairCounts[key] = dsp03SerialNumberChannelPairCounts.TryGetValue(key, out var count) ? count + 1 : 1;
                    }
                }
                else if (module.Value.ApiCode == ResponseCode.NotForThisHardware)
                {
                    if (this.GetApiModuleChannels(module.Key, module.Value.SubType).Any(c => ((int)c.Flags & 1) == 1))
                    {
                        if (module.Value.SerialNumber == 99991)
                        {
                            modulesNotFoundCanHubVci.Add(RecordIdExtensionMethods.GetDescription(RecordId.VCI1, module.Value.UnitType) + " - VCI 2" + (canHubPresent ? " " + Properties.BaseModulesResources.VciChannelsUnavailable : ""));
                        }
                        else if (module.Value.SerialNumber != 99992)
                        {
                            modulesNotFound.Add(string.Format("{0} #{1}", module.Key == RecordId.SerialIMU ? "Serial IMU" : module.Key.GetDescription(module.Value.UnitType), module.Value.SerialNumber));
                        }
                    }
                }
                else if (module.Key == RecordId.VCI1 && module.Value.ApiCode != ResponseCode.Ok && this.modules.Any(m => m.VbbId == RecordId.VCI1))
                {
                    // VCI 1 is reported only when its module logs a channel.
                    if (this.modules.First(m => m.VbbId == RecordId.VCI1).Channels.Any(c => c.IsBeingLogged))
                    {
                        modulesNotFoundCanHubVci.Add(RecordIdExtensionMethods.GetDescription(RecordId.VCI1, module.Value.UnitType) + " - VCI 1" + (canHubPresent ? " " + Properties.BaseModulesResources.VciChannelsUnavailable : ""));
                    }
                }
            }

            if (isActive)
            {
                foreach (var kvp in dsp03SerialNumberChannelPairCounts)
                {
                    modulesNotFound.Add((kvp.Key.Item2 == RecordId.SerialIMU ? "Serial IMU" : RecordId.DSP03.GetDescription((ushort)kvp.Key.Item1)) + (kvp.Value == 1 ? "" : string.Format(" (x{0})", kvp.Value)));
                }

                statusSummary = modulesNotFound.Count > 0 ? string.Join(", ", modulesNotFound) + "." : "";
            }
            else
            {
                if (modulesNotFoundCanHubVci.Count > 0)
                {
                    statusSummary = string.Join(", ", modulesNotFoundCanHubVci) + (canHubPresent ? "" : " - " + Properties.BaseModulesResources.CanHubNotFound) + "." + (modulesNotFound.Count > 0 ? "  " : "");
                }

                if (modulesNotFound.Count > 0)
                {
                    statusSummary += string.Join(", ", modulesNotFound) + " " + Properties.BaseModulesResources.NotFound + ".";
                }
            }

            return statusSummary;
        }

        /// <summary>
        /// Writes what changed of an API channel (newInfo, from GetModifiedData) to the unit; a CAN
        /// Hub's channels from 16 on are VCI 2's. Nothing to write counts as done.
        /// </summary>
        private bool SetApiChannelInformation(RecordId moduleId, byte channelIndex, IVBoxApiChannel currentData, (ChannelRequests modifyType, List<object> modifyInfo) newInfo)
        {
            if (newInfo.modifyType == 0)
            {
                return true;
            }

            ((IVBoxApi)this).SuspendLivePreview();
            var module = this.Modules.FirstOrDefault(m => m.VbbId == moduleId);
            if (module is VBoxApiCanHubModule canHub && channelIndex >= 16)
            {
                moduleId = canHub.CanHubVci2;
                channelIndex -= 16;
            }

            var result = this.Port.Api.SetChannelInformation(moduleId, channelIndex, newInfo.modifyType, newInfo.modifyInfo.ToArray());
            if (result)
            {
                this.UpdateChannelCache(moduleId, channelIndex, currentData);
                if (newInfo.modifyType.HasFlag(ChannelRequests.VisibleChannel))
                {
                    this.RaisePropertyChanged(nameof(this.NumberOfChannelPairsBeingSentToDsp03));
                }

                ((IVBoxApi)this).ReloadEepromRequired = true;
            }

            ((IVBoxApi)this).ResumeLivePreview();
            return result;
        }
    }
}
