/*
 * Builds the view model's collection of detected VBOX API modules from what the port's API
 * reports, and carries out the commands that act on them. CreateModules gets every reported module
 * from GetApiModules and lets CheckForNonSupportedModules raise one-time warnings. It wraps each
 * entry in a module class chosen by its record id, unit type and subtype, then clears channel
 * settings of absent modules and refreshes the summaries and channel counters.
 * IVBoxApi.UpdateChannels writes edited channel lists back to the unit, splitting CAN hub channels
 * across two record ids, and updates the cache and counters when every send succeeds.
 * ExecuteZeroAllGyroRates calibrates each eligible gyro module in turn and reports any failures in
 * one message.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Core.Windows;
using Melmevo.Core.Windows.Contracts;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Geodetics;
using Melmevo.Setup.Modules;
using Melmevo.Support;
using Melmevo.Utilities;
using Melmevo.Utilities.Kernel;
using Melmevo.Utilities.LocalFile;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, IElevationMask, IAdas, IAdasV2, IGetRevisions, IRobotBlend, IRobotSetup, ISupportsPitchRollCalibration, IEthernet, IMediaApi, ICanBusUsage, ICanPorts, ICurrentUniversalLeapSeconds, IOutputConfigure, IBluetooth, IGpsEngineAlwaysRunning, IKalmanFilter, IRealTimeClock, IDualAntenna, IImu, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IDebugMode, IVBoxApi, IVehicleDataBase, ISupportsReadOnlyModules, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput, ICanPassThrough, ISupportsReloadEepromV2
    {
        #region Messages

        private void CreateModules()
        {
            // Local factory for modules without a subtype: entries that IsExternalModule reports
            // true for with the value 35 get an ExternalCan02ApiModule, which also receives Port.
            // All others get a DefaultVBoxApiModule.
            IVBoxApiModule GetModule(IVBoxApi vboxApi, RecordId @as, ushort unitType, int serialNumber, Version version, ResponseCode code) => @as.IsExternalModule(unitType, 35) ? 
                new ExternalCan02ApiModule(vboxApi, @as, unitType, serialNumber, version, code, Port) : 
                new DefaultVBoxApiModule(vboxApi, @as, unitType, serialNumber, version, code);
            // Error logging is started here only when the port is not already logging. The same
            // flag decides whether StopLogging runs at the end, so a log that was already running
            // is not stopped by this method.
            bool isLogging = !Port.LogOnError.IsLogging;
            if (isLogging)
                Port.LogOnError.StartLogging(MelmevoModule.UpdateSettingsFilename(UnitType, SerialNumber, nameof(CreateModules)));
            // GetApiModules returns null when no module qualifies; the collection is then left
            // unchanged and only the two counter updates at the end run.
            apiModules = GetApiModules();
            if (apiModules != null)
            {
                // The collection is rebuilt from scratch on each successful scan, so modules that
                // are no longer reported drop out.
                modules = new ObservableCollection<IVBoxApiModule>();
                KeyValuePair<RecordId, (ResponseCode apiCode, ushort unitType, int serialNumber, Version version, byte subtype)>? canHubModule = null;
                // Warnings are shown before any module is built. A true result makes the loop
                // below skip external modules.
                bool canHubDetected = CheckForNonSupportedModules(apiModules);
                // Passes null for both the serial number and the firmware version of the CAN hub
                // before the CAN hub modules are rebuilt below.
                if (this is ICanHub canHubModuleAccessor)
                    canHubModuleAccessor.CanHub?.SetSerialNumberAndFirmwareVersion(null, null, out _);
                // If a CAN hub was detected, every entry that IsExternalModule reports true for is
                // skipped; otherwise all entries pass this filter. CAN hub entries themselves are
                // added in the second pass.
                foreach (var module in apiModules.Where(m => !canHubDetected || !m.Key.IsExternalModule()))
                {
                    if (!module.IsCanHub())
                    {
                        // A DSP03 entry gets a module only when it was found and the subtype half
                        // of GetUnitAndSubtype is 48. Any other DSP03 entry is dropped here.
                        if (IsDsp03(module))
                        {
                            if (module.Value.ApiCode != ResponseCode.NotFound && VBoxApiModuleBase.GetUnitAndSubtype(module.Value.UnitType).Item2 == 48)
                                modules.Add(new VBoxApiDsp03(this, module.Key, module.Value.UnitType, module.Value.SerialNumber, module.Value.Version, module.Value.ApiCode));
                        }
                        else
                            //creates a special module type if calibrated i.e VBoxApiModuleWithCalibration, otherwise a default type of module i.e DefaultVBoxApiModule can be created
                            modules.Add(module.HasSubtype() ? new VboxApiModuleWithCalibration(Port, this, module.Key, module.Value.UnitType, module.Value.SerialNumber, module.Value.Version, module.Value.ApiCode) : GetModule(this, module.Key, module.Value.UnitType, module.Value.SerialNumber, module.Value.Version, module.Value.ApiCode));
                    }
                }
                // CAN hub modules are added after all other modules. Each receives the
                // GetCanHubSerialNumber result, or 99991 when that is null, along with the CAN hub
                // version and the full apiModules dictionary.
                if (this is ICanHub icanHubModule)
                {
                    foreach (var module in apiModules.Where(m => m.IsCanHub()))
                    {
                        modules.Add(new VBoxApiCanHubModule(this, GetCanHubSerialNumber() ?? 99991, icanHubModule.CanHub?.Version, module, apiModules));
                    }
                }
                // Only modules reported as not found that have channels, none of them logged or
                // sent over CAN, are cleared. A not-found module with even one logged channel
                // keeps its settings.
                foreach (var module in modules.Where(m => m.NotFound && m.Channels.Count > 0 && m.Channels.All(c => !c.IsBeingLogged && !c.IsBeingSentOverCan)))
                    Port.Api.SetChannelInformation(module.VbbId, 0, 0, ChannelStatusBits.None); //Send 0 for all others on our VBOX which are not in use to ensure that empty messags aren't sent.
                if (canHubModule != null)
                {
                    var generatingUnitModule = modules.First(m => m.VbbId == RecordId.MFDUnit);
                    if (generatingUnitModule.ApiCode != ResponseCode.UniversalLeapSeconds)
                    {
                        if (!generatingUnitModule.Channels.Any(c => c.IsBeingLogged))
                            modules.Remove(generatingUnitModule);
                    }
                }
                // The summary is built twice: once for the content and once with false for the
                // error text.
                ExternalModuleSummary.Content = GetExternalModuleSummary();
                ExternalModuleSummary.Error = GetExternalModuleSummary(false);
                // Any pending EEPROM reload flag is cleared once the modules have been rebuilt.
                if (((IVBoxApi)this).ReloadEepromRequired)
                    ((IVBoxApi)this).ReloadEepromRequired = false;
            }
            // Stops only the log that was started above, passing true to StopLogging.
            if (isLogging)
                Port.LogOnError.StopLogging(true);
            // Both counters are refreshed even when no modules were found.
            UpdateNumberOfChannelsBeingSentToDsp03();
            UpdateNumberOfChannelsBeingSentInNewCanSerialMessage();
        }

        /// <summary>
        /// Checks for DSP03 and CAN Hub modules.  Warns the user if any found.
        /// </summary>
        /// <param name="apiModules">List of VBox Api Modules that have already been detected</param>
        /// <returns>True if a CAN Hub module is detected</returns>
        private bool CheckForNonSupportedModules(IDictionary<RecordId, (ResponseCode ApiCode, ushort UnitType, int SerialNumber, Version Version, byte SubType)> apiModules)
        {
            var canHubDetected = false;
            var warnings = WarningMessages.None;
            // Entries reported as not found never raise a warning and never set the CAN hub
            // result.
            foreach (var module in apiModules.Where(m => m.Value.ApiCode != ResponseCode.NotFound))
            {
                // Detection does not depend on the warning flag. canHubDetected becomes true on
                // every call that sees such a module, while the warning itself is raised only the
                // first time.
                if (module.Key.IsExternalModule(module.Value.UnitType, 100))
                {
                    canHubDetected = true;
                    if (!WarningMessageShown.HasFlag(WarningMessages.CanHubDetected))
                        warnings |= WarningMessages.CanHubDetected;
                }
                // Uses the same subtype-48 test that CreateModules applies when deciding whether
                // to build a DSP03 module.
                if (!WarningMessageShown.HasFlag(WarningMessages.Dsp03Detected) && IsDsp03(module) && VBoxApiModuleBase.GetUnitAndSubtype(module.Value.UnitType).Item2 == 48)
                    warnings |= WarningMessages.Dsp03Detected;
            }
            // Both warnings are combined into one message box. WarningMessageShown is updated
            // before the box is shown, so later calls skip any warning already recorded there.
            if (warnings != WarningMessages.None)
            {
                WarningMessageShown |= warnings;
                ShowMessageBoxAlwaysOnTop(GetWarningMessage(warnings), Properties.Resources.Information, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, System.Windows.MessageBoxResult.OK);
            }
            return canHubDetected;
        }

        /// <summary>
        /// With mustHaveCanHub true and no serial number the result is false. Otherwise the unit
        /// type must be 8960 and the serial must be 99991 or 99992, or match the given serial when
        /// mustHaveCanHub is true. Example: (null, 8960, 99992, false) gives true, while (null,
        /// 8960, 99992) gives false.
        /// </summary>
        private bool IsCanHubModule(int? canHubSerialNumber, ushort moduleUnitType, int moduleSerialNumber, bool mustHaveCanHub = true) => !canHubSerialNumber.HasValue && mustHaveCanHub ? false :
              (moduleUnitType == 8960 && (moduleSerialNumber == 99991 || moduleSerialNumber == 99992 || (mustHaveCanHub && moduleSerialNumber == canHubSerialNumber.Value)));

        /// <summary>
        /// True for a DSP03 entry whose subtype half is not 48, which is the complement of the
        /// DSP03 case CreateModules keeps.
        /// </summary>
        private bool IsMfdTouch(KeyValuePair<RecordId, (ResponseCode ApiCode, ushort UnitType, int SerialNumber, Version Version, byte Subtype)> module) =>
           IsDsp03(module) && !(VBoxApiModuleBase.GetUnitAndSubtype(module.Value.UnitType).Item2 == 48);

        #endregion

        #region Commands

        /// <summary>
        /// Whether the ZeroAllGyroRates command can execute
        /// </summary>
        private bool CanZeroAllGyroRates(object param) => !IsBusy && CalibrationMode == CalibrationType.None
            && (Modules?.Sum(m => m is IGyroCalibration gyroCalibrationModule && m.VbbId != RecordId.ExternalGnssCan02 && gyroCalibrationModule.Calibrate.CanExecute(null) ? 1 : 0) > 1);

        /// <summary>
        /// Event Handler for the ZeroAllGyroRates event
        /// </summary>
        private async void ExecuteZeroAllGyroRates(object param)
        {
            // Calibrations run one at a time, each awaited before the next starts.
            List<(RecordId VbbId, int SerialNumber, ushort UnitType)> failedUnits = new List<(RecordId VbbId, int SerialNumber, ushort UnitType)>();
            // Uses the same filter as CanZeroAllGyroRates, which enables the command only when
            // more than one such module exists. Calibrate.CanExecute is checked again here, so a
            // module that has become unavailable since is skipped.
            foreach (var gyro in Modules.Where(m => m is IGyroCalibration && m.VbbId != RecordId.ExternalGnssCan02 && ((IGyroCalibration)m).Calibrate.CanExecute(null)))
            {
                var (success, message) = await ((IGyroCalibration)gyro).PerformCalibration(true);
                // A failure that comes with an empty or whitespace message is not listed, so the
                // final text then reads as complete.
                if (!success && !string.IsNullOrWhiteSpace(message))
                {
                    failedUnits.Add((gyro.VbbId, gyro.SerialNumber, gyro.UnitType));
                }
            }
            // Announces that calibration mode is none, with RecordId.None and 0, once every module
            // has finished and before the summary is shown.
            Messenger.Default.Send((CalibrationType.None, RecordId.None, 0));
            var sb = new StringBuilder(BaseModulesResources.CalibrationComplete);
            if (failedUnits.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine(BaseModulesResources.TheFollowingUnitsFailedToCalibrate);
                // Each failed unit is named from its record id and unit type. A serial suffix such
                // as " #12345" is added except for VBoxMfdTouch and WideBandHr.
                failedUnits.ForEach(u => sb.AppendLine(u.VbbId.GetDescription(u.UnitType) + (u.VbbId == RecordId.VBoxMfdTouch || u.VbbId == RecordId.WideBandHr ? "" : $" #{u.SerialNumber}")));
            }
            var messageBoxMessage = new MessageBoxMessage(null) { Buttons = MessageBoxButton.OK, Title = BaseModulesResources.Information, Text = sb.ToString(), CloseButtonVisibility = Visibility.Collapsed, };
            // Only receivers registered for the "SlidingMessageBoxMessage" token get this message.
            Messenger.Default.Send(messageBoxMessage, "SlidingMessageBoxMessage");
        }

        #endregion

        #region RMCP Commands

        /// <summary>
        /// Lazily queries channels 1 to channelCount. A channel whose type, name and flags request
        /// fails is left out, so the sequence can be shorter than channelCount and gives no index
        /// for each entry.
        /// </summary>
        IEnumerable<(string Name, string Units, float Scaling, float Offset, ChannelStatusBits Flags, byte[] Config)> GetApiModuleChannels(RecordId moduleId, byte channelCount)
        {
            for (var index = 1; index <= channelCount; index++)
            {
                if (Port.Api.TryGetChannelInformation(moduleId, (byte)index, ChannelRequests.ChannelType | ChannelRequests.ChannelName | ChannelRequests.ChannelFlags, out var description))
                {

                    (string Name, string Units, float Scaling, float Offset, ChannelStatusBits flags, byte[] Config) channel = (description.ChannelName, description.ChannelType, 1.0f, 0.0f, description.ChannelFlags, null);
                    // Scaling 1 and offset 0 are kept as defaults when the scaling request fails.
                    if (Port.Api.TryGetChannelScalingAndOffset(moduleId, (byte)index, out var scalingAndOffset))
                        channel = (description.ChannelName, description.ChannelType, scalingAndOffset.Scaling, scalingAndOffset.Offset, description.ChannelFlags, null);
                    // Config stays null when the request fails; otherwise ToArray stores a new
                    // array holding the returned bytes.
                    if (Port.Api.TryGetConfig(moduleId, (byte)index, out var config))
                        channel = (description.ChannelName, description.ChannelType, channel.Scaling, channel.Offset, description.ChannelFlags, config.Take(config.Length).ToArray());
                    yield return channel;
                }
            }
        }

        IDictionary<RecordId, (ResponseCode ApiCode, ushort UnitType, int SerialNumber, Version Version, byte SubType)> GetApiModules()
        {
            // The MFD unit entry is kept even when its code is BadUnitType, while any other entry
            // with that code is dropped.
            var availableModules = Port.Api.GetAvailableModules().Where(m => m.ModuleId == RecordId.MFDUnit || m.Code != ResponseCode.BadUnitType);
            var modules = new Dictionary<RecordId, (ResponseCode ApiCode, ushort UnitType, int SerialNumber, Version Version, byte SubType)>();
            foreach (var module in availableModules)
            {
                var id = module.ModuleId;
                // Modules whose information request fails are skipped without any message.
                var (success, info) = Port.Api.GetModuleInformation(id);
                if (success)
                {
                    //Remove all channels from the module
                    if (info.ApiCode == ResponseCode.NotFound && info.SubType == 0)
                        Port.Api.SetChannelInformation(id, 0, 0, ChannelStatusBits.None);
                    else
                        modules.Add(id, info);
                }
            }
            // Returns null rather than an empty dictionary, which is what CreateModules tests for.
            return modules.Count > 0 ? modules : null;
        }

        #endregion

        #region IVBoxApi

        bool IVBoxApi.UpdateChannels(RecordId moduleId, IList<Melmevo.Comms.Serial.ComPort.ApiProtocol.IApiChannel> channels)
        {
            var success = false;
            IsUpdatingChannels = true;
            ((IVBoxApi)this).SuspendLivePreview();
            // Looks the module up in Modules rather than in the modules field.
            IVBoxApiModule module = Modules.First(m => m.VbbId == moduleId);
            if (module is VBoxApiCanHubModule canHubModule)
            {
                success = true;
                // For a CAN hub, indexes below 16 go to the hub's own record id and 16 and above
                // go to CanHubVci2. success starts as true, so a list that touches only one range
                // can still succeed.
                if (channels.Any(c => c.Index < 16))
                {
                    if (Port.Api.SetChannelInformation(moduleId, channels.Where(c => c.Index < 16).ToList()).Item1)
                        channels.Where(c => c.Index < 16).ForEach(c => UpdateChannelCache(moduleId, c.Index, (IVBoxApiChannel)c));
                    else
                        success = false;
                }
                // The second range is not sent when the first send failed.
                if (success)
                {
                    if (channels.Any(c => c.Index >= 16))
                    {
                        var vciModuleChannels = channels.Where(c => c.Index >= 16).ToList();
                        // The VCI channels are renumbered in place into the second module's own
                        // range before sending; 20 becomes 4, and is restored to 20 afterwards.
                        vciModuleChannels.ForEach(c => c.Index -= 16);
                        if(Port.Api.SetChannelInformation(canHubModule.CanHubVci2, vciModuleChannels).Item1)
                        {
                            // The cache entry is stored under CanHubVci2 with the renumbered
                            // index.
                            vciModuleChannels.ForEach(c => UpdateChannelCache(canHubModule.CanHubVci2, c.Index, (IVBoxApiChannel)c));
                        }
                        else
                            success = false;
                        // The indexes are restored whether or not the send succeeded, so the
                        // caller's channel objects keep their original numbers.
                        vciModuleChannels.ForEach(c => c.Index += 16);
                    }
                }
            }
            else if(Port.Api.SetChannelInformation(moduleId, channels).Item1)
            {
                channels.ForEach(c => UpdateChannelCache(moduleId, c.Index, (IVBoxApiChannel)c));
                success = true;
            }
            // The counters and the reload flag change only on success. The live preview is resumed
            // and IsUpdatingChannels is cleared either way.
            if (success)
            {
                UpdateNumberOfChannelsBeingSentToDsp03();
                UpdateNumberOfChannelsBeingSentInNewCanSerialMessage();
                ((IVBoxApi)this).ReloadEepromRequired = true;
            }
            ((IVBoxApi)this).ResumeLivePreview();
            IsUpdatingChannels = false;
            // The robot-mode channel check runs after every call, including failed ones.
            AreRobotModeSettingsStillOk(RobotSettingToCheck.Channels);
            return success;
        }

        RecordId IVBoxApi.LocalPositionId => RecordId.LocalPosition;

        #endregion
    }
}
