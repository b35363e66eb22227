using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup.Properties;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using static Melmevo.FileRoutines.MelmevoSettingsFiles;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Members of the view model that the module's files call and that none of them holds, written
    /// after the VBOX 3i module's copy of the class (050, ViewModel.ModuleSummaryAndPreview.cs and ViewModel.PropertyChangedHandlers.cs) where
    /// it has them, else from the callers.
    /// </summary>
    public partial class ViewModel
    {
        /// <summary>
        /// The most folders the media page lists before it reports the limit (chosen; no file
        /// gives it).
        /// </summary>
        private const int MaximumDirectoriesCount = 999;

        public bool DisableStaticInitialisation
        {
            get => this.GetDisableStaticInitialisation();
            set => this.SetDisableStaticInitialisation(value);
        }

        public bool VipsExternalImuEnabled
        {
            get => this.GetVipsExternalImuEnabled();
            set => this.SetVipsExternalImuEnabled(value);
        }

        /// <summary>True when the unit's firmware is the version given or later.</summary>
        private bool IsFirmwareVersionHigherOrEquals(int major, int minor, int build) => this.Version != null && this.Version.CompareTo(new Version(major, minor, build)) >= 0;

        /// <summary>The calibration the module is running (Off ends a survey's calibration).</summary>
        private void SetCurrentCalibrationType(CalibrationType calibrationType) => this.CalibrationMode = calibrationType;

        /// <summary>A DSP03 (display) module of the unit's module list.</summary>
        private bool IsDsp03(KeyValuePair<RecordId, (ResponseCode ApiCode, ushort UnitType, int SerialNumber, Version Version, byte SubType)> module) => module.Key.IsDsp03(module.Value.UnitType);

        /// <summary>The message shown once for the modules found that the unit works with in its own way.</summary>
        private static string GetWarningMessage(WarningMessages warnings)
        {
            var message = new StringBuilder();
            if (warnings.HasFlag(WarningMessages.CanHubDetected))
            {
                message.AppendLine(BaseModulesResources.CanDataWillBeTransmittedOnVci2PortOfCanHub);
            }

            if (warnings.HasFlag(WarningMessages.Dsp03Detected))
            {
                message.AppendLine(Resources.Dsp03Detected);
            }

            return message.ToString().TrimEnd();
        }

        /// <summary>
        /// The settings file's module block: the unit's modules and their channels (the same tag the
        /// RSF save gives, GetRsfTag).
        /// </summary>
        private (RsfExtraData, object) GetModulesAsBytes() => this.GetRsfTag();

        /// <summary>
        /// The unit has taken the changed settings: the settings file asked for is now saved, once.
        /// </summary>
        private void Module_OnEepromUpdatedForRsfSave(object sender, SaveRcfFileEventArgs e)
        {
            this.OnEepromSettingsUpdated -= this.Module_OnEepromUpdatedForRsfSave;
            this.OnSettingsSaved(Save(e.FileName, this.UnitType, this.SubType, this.Version, this.SerialNumber,
                this.GetEepromDataAsByteList().ToArray(), this.GetExtraData()));
        }

        private void OnVBoxApiChannelChange((RecordId vBoxApiModuleVbbId, VBoxApiChannelBase channel, ushort moduleUnitType, int moduleSerialNumber) channel)
        {
            this.UpdateAvailableChannels(channel);
        }

        /// <summary>
        /// Keeps the list of channels offered for the outputs in step with an API channel: a
        /// logged channel that is set up right is listed (as GetAvailableChannelsVBoxApi lists
        /// them), any other is taken out.
        /// </summary>
        private void UpdateAvailableChannels((RecordId VbbId, VBoxApiChannelBase Channel, ushort UnitType, int SerialNumber) apiChannel)
        {
            Action update = () =>
            {
                var listed = this.AvailableChannels.Where(c => c.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> t && t.Item2 == apiChannel.Channel).ToList();
                if (apiChannel.Channel.IsBeingLogged && apiChannel.Channel.IsConfiguredOk && VBoxApiChannelBase.IsUsedInAvailableChannels(apiChannel.VbbId, apiChannel.Channel.Index))
                {
                    if (listed.Count == 0)
                    {
                        this.AvailableChannels.Add(new AvailableChannel(apiChannel.Channel.Index, new ValueTuple<RecordId, VBoxApiChannelBase, ushort>(apiChannel.VbbId, apiChannel.Channel, apiChannel.UnitType), apiChannel.Channel.IsBeingSentOverSerial, apiChannel.SerialNumber));
                    }
                }
                else
                {
                    listed.ForEach(c => this.AvailableChannels.Remove(c));
                }
            };

            if (this.dispatcher != null)
            {
                this.dispatcher.Invoke(update);
            }
            else
            {
                update();
            }
        }

        private void OnPreviewModeChanged((RecordId vBoxApiModuleVbbId, ApiPreviewMode apiPreviewMode) obj)
        {
            bool oldGnssRequired = this.PreviewGnssRequired;
            this.PreviewGnssRequired = obj.apiPreviewMode == ApiPreviewMode.RealTime && obj.vBoxApiModuleVbbId != RecordId.GpsModule;
            this.PreviewModule = obj.vBoxApiModuleVbbId != RecordId.None && obj.apiPreviewMode != ApiPreviewMode.Off ? obj.vBoxApiModuleVbbId : RecordId.None;
            // An empty sign-post list clears the positions drawn while the GNSS preview ran.
            if (oldGnssRequired && !this.PreviewGnssRequired)
            {
                Messenger.Default.Send(new List<Melmevo.Libraries.Adas.ISignPost>());
            }
        }

        private void OnSetProperty((Messages message, bool value) data)
        {
            if (data.message == Messages.IsBusy)
            {
                this.IsBusy = data.value;
            }
        }

        private void OnDisplayPageChanged(PageId page)
        {
            var oldPreview2 = this.previewModule2;
            // A second preview module is used only on the advanced robot page, when a VCI 2 module
            // is there.
            this.previewModule2 = page == PageId.AdvancedRobotConfig ? RecordId.VCI2 : RecordId.None;
            if (this.Modules?.FirstOrDefault(m => m.VbbId == this.previewModule2) == null)
            {
                this.previewModule2 = RecordId.None;
            }

            if (oldPreview2 != RecordId.None && oldPreview2 != this.previewModule2)
            {
                this.Modules?.FirstOrDefault(m => m.VbbId == oldPreview2)?.UpdatePreview(null);
            }
        }

        /// <summary>The CAN02 modules check their send-over-CAN channels, in order, on the dispatcher given.</summary>
        private void OnCheckCan02SendOverCanChannelsInOrder((Messages message, Dispatcher dispatcher) data)
        {
            this.CheckSendOverCanChannels(data.dispatcher);
        }

        private void PreviewTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The module is read once, so the whole tick works on one module.
            var moduleToPreview = this.PreviewModule;
            if (moduleToPreview == RecordId.None || this.Modules == null)
            {
                return;
            }

            var modulesToCheck = new List<RecordId> { moduleToPreview };
            if (this.PreviewGnssRequired)
            {
                modulesToCheck.Add(RecordId.GpsModule);
            }

            if (this.PreviewCanHubVci2Id != RecordId.None)
            {
                modulesToCheck.Add(this.PreviewCanHubVci2Id);
            }

            if (this.previewModule2 != RecordId.None)
            {
                modulesToCheck.Add(this.previewModule2);
            }

            var (success, returnedData) = this.Port.Api.GetLiveChannelData(modulesToCheck);
            if (success)
            {
                var preview = this.Modules.First(m => m.VbbId == moduleToPreview);
                if (this.PreviewCanHubVci2Id != RecordId.None)
                {
                    // VCI 2's data follows the first module's, in the 0-15 then 16+ layout the
                    // channel indices expect.
                    List<float> canHubVciData = returnedData.First().liveData;
                    canHubVciData.AddRange(returnedData.Last().liveData);
                    preview.UpdatePreview(canHubVciData);
                }
                else
                {
                    preview.UpdatePreview(returnedData.First(d => d.module == moduleToPreview).liveData);
                }

                if (this.previewModule2 != RecordId.None)
                {
                    this.Modules.First(m => m.VbbId == this.previewModule2).UpdatePreview(returnedData.First(d => d.module == this.previewModule2).liveData);
                }

                if (this.PreviewGnssRequired)
                {
                    this.Modules.First(m => m.VbbId == RecordId.GpsModule).UpdatePreview(returnedData.First(d => d.module == RecordId.GpsModule).liveData);
                }
            }
        }

        /// <summary>
        /// Keeps the unit's values of a channel as last written, so that the next write sends only
        /// what changed (GetModifiedData).
        /// </summary>
        private void UpdateChannelCache(RecordId moduleId, int channelIndex, IVBoxApiChannel channel)
        {
            if (this.AvailableChannelsCache.TryGetValue(moduleId, out var cache) && channelIndex < cache.Count)
            {
                cache[channelIndex] = (string.IsNullOrWhiteSpace(channel.Name) ? "" : channel.Name, string.IsNullOrWhiteSpace(channel.Units) ? "" : channel.Units,
                    Convert.ToSingle(channel.Scale), Convert.ToSingle(channel.Offset), channel.CurrentStatus(), channel.ExtraInformation);
            }
        }

        /// <summary>
        /// What of a channel differs from the unit's values last read or written: the request's
        /// flags and the new values, in the order of the flags.
        /// </summary>
        private (ChannelRequests modifyType, List<object> modifyInfo) GetModifiedData(RecordId moduleId, int channelIndex, IVBoxApiChannel currentData)
        {
            var preview = this.Modules.DefaultIfEmpty(null).FirstOrDefault(m => m?.VbbId == moduleId);
            // A CAN Hub shows its two VCIs as one channel list; from index 16 on it is VCI 2.
            if (preview is VBoxApiCanHubModule canHubModule && channelIndex >= 16)
            {
                moduleId = canHubModule.CanHubVci2;
                channelIndex -= 16;
            }

            var (originalName, originalUnits, originalScale, originalOffset, originalVisibleChannelStatus, originalExtraInformation) = this.AvailableChannelsCache[moduleId][channelIndex];
            return ((ChannelRequests)0, new List<object>())
                .AddModifiedData(ChannelRequests.Name, (string.IsNullOrWhiteSpace(currentData.Name) ? "" : currentData.Name, originalName))
                .AddModifiedData(ChannelRequests.Units, (string.IsNullOrWhiteSpace(currentData.Units) ? "" : currentData.Units, originalUnits))
                .AddModifiedData(ChannelRequests.Scale, (Convert.ToSingle(currentData.Scale), originalScale))
                .AddModifiedData(ChannelRequests.Offset, (Convert.ToSingle(currentData.Offset), originalOffset))
                .AddModifiedData(ChannelRequests.VisibleChannel, (currentData.CurrentStatus(), originalVisibleChannelStatus))
                .AddModifiedExtraConfigData(currentData.ExtraInformation, originalExtraInformation);
        }
    }

    /// <summary>
    /// The roof mount's members that the view model follows by name.
    /// </summary>
    public interface IRoofMount
    {
        bool IsInUse { get; set; }

        bool IsAdasLowDynamicsMode { get; set; }
    }

    /// <summary>
    /// Messages the module sends about its own state (the calibration it runs, say): the sender,
    /// the message and its value, through the messenger.
    /// </summary>
    internal static class Message
    {
        public static void Send<T>(object sender, Messages message, T value) => Messenger.Default.Send((sender, message, value));
    }

    /// <summary>
    /// The unit's module list and the settings file's module blocks, in the forms the module's
    /// files ask them (a later core's names on this core's tuples and arrays).
    /// </summary>
    internal static class ApiModuleExtensions
    {
        /// <summary>A CAN Hub: an external module of unit type 100 (as ViewModel.CanInputModules.cs's IsCanHub reads a saved module).</summary>
        public static bool IsCanHub(this KeyValuePair<RecordId, (ResponseCode ApiCode, ushort UnitType, int SerialNumber, Version Version, byte SubType)> module) => module.Key.IsExternalModule(module.Value.UnitType, 100);

        /// <summary>A module with a subtype: one the user calibrates.</summary>
        public static bool HasSubtype(this KeyValuePair<RecordId, (ResponseCode ApiCode, ushort UnitType, int SerialNumber, Version Version, byte SubType)> module) => module.Value.SubType != 0;

        public static ushort GetUnitTypeFromModuleInfo(this byte[] moduleInfo, bool includeSubType) => MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(moduleInfo, includeSubType);

        public static int GetSerialNumberFromModuleInfo(this byte[] moduleInfo) => MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(moduleInfo);
    }
}

namespace Melmevo.VBox.Setup
{
    using System.Windows.Input;

    /// <summary>The command that restores the unit's settings from its backup file.</summary>
    public partial class ViewModel
    {
        public ICommand RestoreFromBackUp { get; private set; }
    }
}
