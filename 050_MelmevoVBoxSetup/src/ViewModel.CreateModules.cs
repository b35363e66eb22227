/*
 * Discovers the modules connected to the VBox, builds the module view models from them, writes
 * channel settings back to the device and zeroes gyro rates across all eligible modules.
 * CreateModules calls GetApiModules, registers the external CAN hub's serial number and firmware,
 * then fills the modules collection and clears channel information on the device for missing
 * modules that nothing uses. UpdateChannels writes channel lists through Port.Api and mirrors
 * successful writes into the channel cache, splitting CAN hub channels across two record ids at
 * index 16. CanZeroAllGyroRates guards ExecuteZeroAllGyroRates, which calibrates each eligible
 * module in turn and reports failures through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using BaseModulesResources = Melmevo.VBox.Setup.Properties.BaseModulesResources;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// View model for the VBox setup application.
    /// </summary>
    public partial class ViewModel :
        VBoxModule,
        ISupportsPitchRollCalibration,
        IRobotSetup,
        IVBoxApi,
        IKalmanFilter,
        IAdasV2,
        IAdas,
        ICanPassThrough,
        IRealTimeClock,
        IOutputConfigure,
        IFrontPanel,
        IBluetooth,
        IGetRevisions,
        IExternalBattery,
        IDebugMode,
        IElevationMask,
        ICurrentUniversalLeapSeconds,
        ICanHubV2,
        ICanHub,
        IVehicleDataBase,
        ISupportsReadOnlyModules,
        IDualAntenna,
        ISupportsInternalA2DCalibration,
        ICanBusUsage, 
        IRobotBlend,
        IChannelInfo_tWheelSpeedInput,
        IWheelSpeedInput
    {
        /// <summary>
        /// Writes the given channel settings to the specified module.
        /// </summary>
        bool IVBoxApi.UpdateChannels(RecordId moduleId, IList<IApiChannel> channels)
        {
            // Starts false so that a failed write on the non-hub path returns false.
            bool operationSuccessful = false;
            // The busy flag and the live preview suspension are undone after the writes, whichever
            // branch runs.
            IsUpdatingChannels = true;
            ((IVBoxApi)this).SuspendLivePreview();

            // First throws InvalidOperationException when no module has this record id.
            var module = Modules.First(m => m.VbbId == moduleId);
            // CAN hub channels span two pages: indices 0 to 15 are written to moduleId and indices
            // 16 and up to the hub's CanHubVci2 record.
            if (module is VBoxApiCanHubModule)
            {
                // Starts true so that a list holding only one page, or no channels, counts as
                // success.
                operationSuccessful = true;

                if (channels.Any(c => c.Index < 16))
                {
                    // Item1 of the returned tuple is the success flag.
                    if (Port.Api.SetChannelInformation(moduleId, channels.Where(c => c.Index < 16).ToList(), ChannelRequests.All).Item1)
                    {
                        // The cache is only updated once the device has accepted the write.
                        channels.Where(c => c.Index < 16).ForEach(c => UpdateChannelCache(moduleId, c.Index, (IVBoxApiChannel)c));
                    }
                    else
                    {
                        operationSuccessful = false;
                    }
                }

                // The second page is skipped when the first page failed.
                if (operationSuccessful && channels.Any(c => c.Index >= 16))
                {
                    var secondPageOfChannels = channels.Where(c => c.Index >= 16).ToList();
                    // Rebases the caller's own channel objects, so index 18 is sent as 2. The
                    // indices are shifted back on both outcomes below.
                    secondPageOfChannels.ForEach(c => c.Index -= 16);
                    if (Port.Api.SetChannelInformation(((VBoxApiCanHubModule)module).CanHubVci2, secondPageOfChannels, ChannelRequests.All).Item1)
                    {
                        // Cache entries for this page are keyed by the CanHubVci2 record and the
                        // rebased index.
                        secondPageOfChannels.ForEach(c => UpdateChannelCache(((VBoxApiCanHubModule)module).CanHubVci2, c.Index, (IVBoxApiChannel)c));
                        // Restores the original indices.
                        secondPageOfChannels.ForEach(c => c.Index += 16);
                    }
                    else
                    {
                        // Indices are restored on failure too, so the caller's list is left
                        // unchanged.
                        secondPageOfChannels.ForEach(c => c.Index += 16);
                        operationSuccessful = false;
                    }
                }
            }
            else if (Port.Api.SetChannelInformation(moduleId, channels, ChannelRequests.All).Item1)
            {
                // Non-hub modules take the whole list in one write.
                channels.ForEach(c => UpdateChannelCache(moduleId, c.Index, (IVBoxApiChannel)c));
                operationSuccessful = true;
            }
            
            if (operationSuccessful)
            {
                // These derived counts depend on the channel settings, so bindings are told to
                // re-read them after a successful write.
                RaisePropertyChanged(() => NumberOfChannelPairsBeingSentToDsp03);
                RaisePropertyChanged(() => NumberOfChannelsBeingSentInNewCanSerialMessage);
                ((IVBoxApi)this).ReloadEepromRequired = true;
            }

            ((IVBoxApi)this).ResumeLivePreview();
            IsUpdatingChannels = false;
            // Robot mode settings are re-checked after every call, including failed ones.
            AreRobotModeSettingsStillOk(RobotSettingToCheck.CanModules);
            return operationSuccessful;
        }

        /// <summary>
        /// Determines whether there more than one gyro calibratable item in the VBox,
        /// and hence whether a mass zero operation is viable.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        /// <c>true</c> if this instance can mass zero all yaw rates; otherwise, <c>false</c>.
        /// </returns>
        private bool CanZeroAllGyroRates(object param)
        {
            return (!IsBusy && CalibrationMode == CalibrationType.None) && 
                (Modules?.Sum(m => m is IGyroCalibration gyro && m.VbbId != RecordId.VBoxSpeed && gyro.Calibrate.CanExecute(null) ? 1 : 0) ?? 0) > 1;
        }

        /// <summary>
        /// Creates VBox modules.
        /// </summary>
        private void CreateModules()
        {
            // GetApiModules returns null when nothing is found. The existing modules collection is
            // then left as it was.
            apiModules = GetApiModules();
            if (apiModules != null)
            {
                // The collection is rebuilt from scratch on each call.
                modules = new ObservableCollection<IVBoxApiModule>();

                // Either we've got a CAN hub or not
                ((ICanHub)this).CanHub.SetSerialNumberAndFirmwareVersion(null, 0, out _);

                // Holds the last external module whose serial number and firmware the hub
                // accepted.
                KeyValuePair<RecordId, (ResponseCode, ushort, int, Version, byte)>? canHubModule = null;
                bool canHubError = false;
                // Each external module with a unit present is offered to the hub. A rejection
                // shows the error and clears the hub details. canHubError reflects only the last
                // item checked.
                foreach (var item in apiModules.Where(m => m.Key.IsExternalModule(m.Value.Item2, PreviewTimerUpdate) && m.Value.Item1 != ResponseCode.NoUnitFound))
                {
                    canHubError = !((ICanHub)this).CanHub.SetSerialNumberAndFirmwareVersion(item.Value.Item3, item.Value.Item4, out string errorMessage, item.Key);
                    if (canHubError)
                    {
                        this.ShowMessageBoxAlwaysOnTop(errorMessage, Properties.Resources.Information, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.OK);
                        ((ICanHub)this).CanHub.SetSerialNumberAndFirmwareVersion(null, 0, out _);
                    }
                    else
                    {
                        canHubModule = item;
                    }
                }

                // After a hub error, external modules are left out. ModuleSerialNumberIsForCanHub
                // filters the rest.
                foreach (var apiModule in apiModules.Where(m => (!canHubError || !m.Key.IsExternalModule()) && ModuleSerialNumberIsForCanHub(m, canHubModule.HasValue)))
                {
                    if (this.IsDsp03(apiModule))
                    {
                        // DSP03 entries are added only when a unit is present and the subtype is
                        // 48. Other subtypes, which IsMfdTouch matches, are not added here.
                        if (apiModule.Value.Item1 != ResponseCode.NoUnitFound && VBoxApiModuleBase.GetUnitAndSubtype(apiModule.Value.Item2).Item2 == 48)
                        {
                            modules.Add(new VBoxApiDsp03(this, apiModule.Key, apiModule.Value.Item2, apiModule.Value.Item3, apiModule.Value.Item4, apiModule.Value.Item1));
                        }
                    }
                    else
                    {
                        // HasCalibrationSupport picks the class. The calibration variant also
                        // receives Port.
                        modules.Add(!HasCalibrationSupport(apiModule) ? (IVBoxApiModule)new DefaultVBoxApiModule(this, apiModule.Key, apiModule.Value.Item2, apiModule.Value.Item3, apiModule.Value.Item4, apiModule.Value.Item1) : new VboxApiModuleWithCalibration(Port, this, apiModule.Key, apiModule.Value.Item2, apiModule.Value.Item3, apiModule.Value.Item4, apiModule.Value.Item1));
                    }
                }

                // Each entry with unit type 8960 and serial number 99991 becomes a
                // VBoxApiCanHubModule, which is given the whole apiModules dictionary. The hub
                // serial number falls back to 99991 when none was set.
                foreach (var apiModule in apiModules.Where(m => m.Value.Item2 == 8960 && m.Value.Item3 == 99991))
                {
                    modules.Add(new VBoxApiCanHubModule(this, this.CanHub.SerialNumber ?? 99991, this.CanHub.Version, apiModule, apiModules));
                }
                
                // Missing modules whose channels are neither logged nor sent over CAN have their
                // channel information cleared on the device.
                foreach (var m in modules.Where(m => m.NotFound && m.Channels.Count > 0 && m.Channels.All(c => c.IsBeingLogged == false && c.IsBeingSentOverCan == false)))
                {
                    Port.Api.SetChannelInformation(m.VbbId, 0, ChannelRequests.None, ChannelStatusBits.None);
                }

                if (canHubModule.HasValue)
                {
                    // First throws if no VBoxInputsOutputs module was created.
                    var vboxInputs = modules.First(m => m.VbbId == RecordId.VBoxInputsOutputs);
                    // With an accepted hub, the inputs/outputs module is dropped unless it
                    // answered Ok or has a logged channel.
                    if (vboxInputs.ApiCode != ResponseCode.Ok && !vboxInputs.Channels.Any(c => c.IsBeingLogged))
                    {
                        modules.Remove(vboxInputs);
                    }
                }

                // The summary is built twice, with true for the content text and false for the
                // error text.
                ExternalModuleSummary.Content = GetExternalModuleSummary(true);
                ExternalModuleSummary.Error = GetExternalModuleSummary(false);
                if (((IVBoxApi)this).ReloadEepromRequired)
                {
                    ((IVBoxApi)this).ReloadEepromRequired = false;
                }
            }
        }

        /// <summary>
        /// Checks if module is a CAN Hub.
        /// </summary>
        private bool IsCanHubModule(int? canHubSerialNumber, ushort moduleUnitType, int moduleSerialNumber, bool mustHaveCanHub = true) {
            // Needs unit type 8960 and a serial number of 99991, of 99992 or equal to the hub's.
            // For example, a null hub serial number with mustHaveCanHub true gives false at once.
            // With mustHaveCanHub false, the hub serial number is never read, so Value is not
            // evaluated on null.
            return (canHubSerialNumber != null || !mustHaveCanHub) && moduleUnitType == 8960 &&
                (moduleSerialNumber == 99991 || moduleSerialNumber == 99992 || (mustHaveCanHub && moduleSerialNumber == canHubSerialNumber.Value));
        }

        /// <summary>
        /// Determines whether [is DSP03/IS2S module with touch channels] [the specified module].
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns>
        ///   <c>true</c> if [is DSP03/IS2S module with touch channels] [the specified module]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsMfdTouch(KeyValuePair<RecordId, (ResponseCode, ushort, int, Version, byte)> module) {
            // Is the complement of CreateModules' subtype 48 test for DSP03 entries.
            return this.IsDsp03(module) && VBoxApiModuleBase.GetUnitAndSubtype(module.Value.Item2).Item2 != 48;
        }

        /// <summary>
        /// Zeros the rate of all eligible devices.
        /// A list of devices that failed shall be returned, in the event there is one.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private async void ExecuteZeroAllGyroRates(object param)
        {
            // Lets build a list of devices that fail to calibrate.
            List<(RecordId, int, ushort)> failedUnits = new List<(RecordId, int, ushort)>();

            // Uses the same eligibility filter as CanZeroAllGyroRates. Each calibration is awaited
            // before the next starts.
            foreach (var gyro in Modules.Where(m => m is IGyroCalibration calibration && m.VbbId != RecordId.VBoxSpeed
            && calibration.Calibrate.CanExecute(null))) {

                var (ok, msg) = await ((IGyroCalibration)gyro).PerformCalibration(true);
                // A failure is only listed when it carries a non-blank message.
                if (!ok && !string.IsNullOrWhiteSpace(msg))
                    failedUnits.Add((gyro.VbbId, gyro.SerialNumber, gyro.UnitType));

            }

            // Broadcasts CalibrationType.None with a null record id once every calibration has
            // finished.
            Messenger.Default.Send((CalibrationType.None, RecordId.Null, 0));
            
            // Display a message box to say it's complete.
            StringBuilder sb = new StringBuilder(BaseModulesResources.CalibrationComplete);
            // The completion text is always shown. The failure list is appended only when some
            // unit failed.
            if (failedUnits.Count > 0) {

                // Append what's inside the failedUnits array, adding the relevant strings.
                sb.AppendLine();
                sb.AppendLine(BaseModulesResources.TheFollowingUnitsFailedToCalibrate);

                // Gen the entries to append.
                failedUnits.ForEach(u => 
                    sb.AppendLine(u.Item1.GetDescription(u.Item3) + (u.Item1 == RecordId.VBoxSpeedS1 ? "" : string.Format(" #{0}", u.Item2))));
                
            }
            var message = new Melmevo.WPF.Utilities.MessageBoxMessage(null)
                    { Buttons = System.Windows.MessageBoxButton.OK, Title = BaseModulesResources.Information, Text = sb.ToString(), CloseButtonVisibility = System.Windows.Visibility.Collapsed };
            // Only receivers registered with this token get the message.
            Messenger.Default.Send(message, "SlidingMessageBoxMessage");

        }

        /// <summary>
        /// Gets all the modules that could possibly be connected to the VBox.
        /// </summary>
        /// <returns>Dictionary of module records identifiers and module information such as status, unit type, serial number, firmware version and number of channels.</returns>
        private IDictionary<RecordId, (ResponseCode, ushort, int, Version, byte)> GetApiModules()
        {
            var availableModules = new Dictionary<RecordId, (ResponseCode, ushort, int, Version, byte)>();
            // Every available module is queried for its full information.
            foreach (var module in Port.Api.GetAvailableModules())
            {
                var moduleRecordId = module.Item1;
                var moduleInformation = Port.Api.GetModuleInformation(moduleRecordId, ModuleRequests.All);

                // Skips modules whose query failed and modules reporting UnknownModule.
                // VBoxInputsOutputs is kept even when unknown.
                if (!moduleInformation.Item1 || (moduleInformation.Item2.Item1 == ResponseCode.UnknownModule && moduleRecordId != RecordId.VBoxInputsOutputs))
                {
                    continue;
                }

                // A module with no unit found and zero channels has its channel information
                // cleared and is left out. One with no unit found but some channels is kept, so
                // CreateModules can still see them.
                if (moduleInformation.Item2.Item1 == ResponseCode.NoUnitFound && moduleInformation.Item2.Item5 == (byte)0)
                {
                    Port.Api.SetChannelInformation(moduleRecordId, 0, ChannelRequests.None, ChannelStatusBits.None);
                    continue;
                }
                
                // Dictionary.Add throws ArgumentException if a record id repeats.
                availableModules.Add(moduleRecordId, moduleInformation.Item2);
            }

            // An empty result becomes null, which makes CreateModules do nothing.
            return availableModules.Count > 0 ? availableModules : null;
        }
    }
}
