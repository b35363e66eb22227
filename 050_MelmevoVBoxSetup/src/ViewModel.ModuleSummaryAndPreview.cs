/*
 * Builds status text and live previews for a VBox setup view model. GetExternalModuleSummary walks
 * ApiModules and lists external modules that responded, or that are missing or unsupported.
 * GetModifiedData and SetApiChannelInformation compare a channel's edited settings with
 * AvailableChannelsCache and send the result through Port.Api. PreviewTimer_Elapsed polls live
 * data for PreviewModule, plus GNSS, a CAN hub's second VCI and previewModule2 when these are set.
 * It pushes the data into each module's UpdatePreview and sends sign posts through the Messenger.
 * OnPreviewModeChanged and OnDisplayPageChanged set the state the timer reads, and CAN hub modules
 * expose their second VCI's channels as indexes 16 and above.
 */
namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Timers;
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol;
    using Melmevo.FileRoutines;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
    using Melmevo.Libraries.Adas;
    using Melmevo.Utilities;
    using Melmevo.WPF.Utilities;
    using Melmevo.util;

    public partial class ViewModel
        : VBoxModule,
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
        /// With isActive true, lists modules that answered Ok, grouped by masked serial number and
        /// record id. With isActive false, lists modules that reported NotForThisHardware while
        /// having a visible channel, plus VCI entries, and appends the not-found text. The result
        /// is an empty string when nothing qualifies.
        /// </summary>
        private string GetExternalModuleSummary(bool isActive)
        {
            var statusSummary = "";
            List<string> modulesNotFound = new List<string>();
            List<string> modulesNotFoundCanHubVci = new List<string>();
            // A known CAN hub serial number adds the unavailable-channels note to each VCI entry
            // and suppresses the CAN-hub-not-found suffix.
            bool canHubPresent = this.CanHub.SerialNumber != null;

            // Counts modules per (serial number & 0xFF00, record id) pair, so serials 0x1234 and
            // 0x12AB share the key 0x1200 and are counted together.
            Dictionary<Tuple<int, RecordId>, int> dsp03SerialNumberChannelPairCounts = new Dictionary<Tuple<int, RecordId>, int>();
            // MFD touch modules are always skipped, and in active mode so are CAN hub modules. A
            // module is kept if it is external or the Serial IMU, or, in inactive mode, if it is
            // VCI1 while a CAN hub serial number is known.
            foreach (var module in ApiModules.Where(m =>
                    (!IsMfdTouch(m) && (!isActive || !IsCanHubModule(CanHub.SerialNumber, m.Value.serialNumber, m.Value.moduleNumber, true)))
                    && (m.Key.IsExternalModule() || m.Key == RecordId.SerialIMU || (CanHub.SerialNumber != null && m.Key == RecordId.VCI1 && !isActive))))
            {
                if (isActive)
                {
                    // Module numbers 99991 and 99992 never enter the active count.
                    if ((module.Value.moduleNumber != 99991 && module.Value.moduleNumber != 99992))
                    {
                        if (module.Value.responseCode == ResponseCode.Ok)
                        {
                            // The masked key is built three times here; all three copies must use
                            // the same mask or the counts split.
                            if (dsp03SerialNumberChannelPairCounts.ContainsKey(new Tuple<int, RecordId>(module.Value.serialNumber & 0xFF00, module.Key)))
                                dsp03SerialNumberChannelPairCounts[new Tuple<int, RecordId>(module.Value.serialNumber & 0xFF00, module.Key)]++;
                            else
                                dsp03SerialNumberChannelPairCounts.Add(new Tuple<int, RecordId>(module.Value.serialNumber & 0xFF00, module.Key), 1);
                        }
                    }
                }
                else
                {
                    if (module.Value.responseCode == ResponseCode.NotForThisHardware)
                    {
                        // Only modules with at least one channel whose visibleChannelStatus has
                        // bit value 1 set are reported.
                        if (GetApiModuleChannels(module.Key, module.Value.moduleType).Any(c => ((int)c.visibleChannelStatus & 1) == 1))
                        {
                            // Module number 99991 is listed as VCI 2 in the CAN hub list; 99992
                            // adds nothing.
                            if (module.Value.moduleNumber == 99991 || module.Value.moduleNumber == 99992)
                            {
                                if (module.Value.moduleNumber == 99991)
                                {
                                    modulesNotFoundCanHubVci.Add(RecordIdExtensionMethods.GetDescription(RecordId.VCI1, module.Value.serialNumber) + " - VCI 2" + (canHubPresent ? " " + Properties.BaseModulesResources.VciChannelsUnavailable : ""));
                                }
                            }
                            else
                                modulesNotFound.Add(string.Format("{0} #{1}", module.Key == RecordId.SerialIMU ? "Serial IMU" : module.Key.GetDescription(module.Value.serialNumber), module.Value.moduleNumber));
                        }
                    }
                    else if (module.Key == RecordId.VCI1 && module.Value.responseCode != ResponseCode.Ok && modules.Any(m => m.VbbId == RecordId.VCI1))
                    {
                        // A VCI1 that did not answer Ok is reported only when its loaded module
                        // has at least one channel being logged.
                        if (modules.First(m => m.VbbId == RecordId.VCI1).Channels.Sum(c => c.IsBeingLogged ? 1 : 0) > 0)
                        {
                            modulesNotFoundCanHubVci.Add(RecordIdExtensionMethods.GetDescription(RecordId.VCI1, module.Value.serialNumber) + " - VCI 1" + (canHubPresent ? " " + Properties.BaseModulesResources.VciChannelsUnavailable : ""));
                        }
                    }
                }
            }

            if (isActive)
            {

                foreach (var kvp in dsp03SerialNumberChannelPairCounts)
                {
                    // A group counted once shows just its name; a count of 3 gives the name
                    // followed by " (x3)".
                    modulesNotFound.Add((kvp.Key.Item2 == RecordId.SerialIMU ? "Serial IMU" : RecordId.DSP03.GetDescription((ushort)kvp.Key.Item1)) + (kvp.Value == 1 ? "" : string.Format(" (x{0})", kvp.Value)));
                }

                // Entries are joined with commas and end with a period, for example "A, B (x2).".
                statusSummary = modulesNotFound.Count > 0 ? string.Join(", ", modulesNotFound) + "." : "";
            }
            else
            {
                if (modulesNotFoundCanHubVci.Count > 0)
                {
                    // VCI entries come first as one sentence; two spaces separate it from the
                    // not-found sentence built next.
                    statusSummary = string.Join(", ", modulesNotFoundCanHubVci) + (canHubPresent ? "" : " - " + Properties.BaseModulesResources.CanHubNotFound) + "." + (modulesNotFound.Count > 0 ? "  " : "");
                }

                if (modulesNotFound.Count > 0)
                {
                    // Appended after any VCI text, giving entries like "Serial IMU #2" followed by
                    // the not-found word and a period.
                    statusSummary += string.Join(", ", modulesNotFound) + " " + Properties.BaseModulesResources.NotFound + ".";
                }
            }
            return statusSummary;
        }

        /// <summary>
        /// Returns the request flags and values that differ between the edited channel and the
        /// cached original. SetApiChannelInformation returns at once when no flag is set.
        /// </summary>
        private (ChannelRequests modifyType, List<object> modifyInfo) GetModifiedData(RecordId moduleId, int channelIndex, IVBoxApiChannel currentData)
        {
            var preview = Modules.DefaultIfEmpty(null).FirstOrDefault(m => m.VbbId == moduleId);
            // On a CAN hub, indexes from 16 belong to the second VCI; index 20 becomes channel 4
            // of CanHubVci2.
            if (preview is VBoxApiCanHubModule && channelIndex >= 16)
            {
                moduleId = ((VBoxApiCanHubModule)preview).CanHubVci2;
                channelIndex -= 16;
            }
            // The cache holds one tuple per channel: name, units, scale, offset, visible status
            // and extra information.
            var (originalName, originalUnits, originalScale, originalOffset, originalVisibleChannelStatus, originalExtraInformation) = AvailableChannelsCache[moduleId][channelIndex];
            // Starts from no flags and an empty list. Blank names and units are reduced to ""
            // before being paired with the originals, and scale and offset are converted to float.
            return ((ChannelRequests)0, new List<object>())
                .AddModifiedData(ChannelRequests.Name, (string.IsNullOrWhiteSpace(currentData.Name) ? "" : currentData.Name, originalName))
                .AddModifiedData(ChannelRequests.Units, (string.IsNullOrWhiteSpace(currentData.Units) ? "" : currentData.Units, originalUnits))
                .AddModifiedData(ChannelRequests.Scale, (Convert.ToSingle(currentData.Scale), originalScale))
                .AddModifiedData(ChannelRequests.Offset, (Convert.ToSingle(currentData.Offset), originalOffset))
                .AddModifiedData(ChannelRequests.VisibleChannel, (currentData.CurrentStatus(), originalVisibleChannelStatus))
                .AddModifiedExtraConfigData(currentData.ExtraInformation, originalExtraInformation);
        }


        /// <summary>
        /// Delegates to VBoxApiModuleBase using the entry's record id and serial number.
        /// </summary>
        private bool IsDsp03(KeyValuePair<RecordId, (ResponseCode responseCode, ushort serialNumber, int moduleNumber, Version version, byte moduleType)> module)
        {
            return VBoxApiModuleBase.IsDsp03(module.Key, module.Value.serialNumber);
        }

        /// <summary>
        /// Reads the GpsModule's live data and tests bit value 8 of the value at index 22. It
        /// returns false if the request fails.
        /// </summary>
        public bool IsImuKalmanFilterInitialised()
        {
            var (success, returnedData) = Port.Api.GetLiveChannelData(new List<RecordId> { RecordId.GpsModule });
            return (success && (Convert.ToUInt32(returnedData[0].liveData[22]) & 8u) == 8u);
        }

        /// <summary>
        /// A non-empty message is shown above the standard reset text, separated by a blank line.
        /// The box is sent with the "SlidingMessageBoxMessage" token and has no close button.
        /// </summary>
        public void InformUserKalmanFilterHasBeenReset(string message = "")
        {
            Messenger.Default.Send(new MessageBoxMessage(null)
            {
                Buttons = MessageBoxButton.OK,
                Title = Properties.BaseModulesResources.Information,
                Text = string.IsNullOrEmpty(message) ? Properties.BaseModulesResources.KalmanFilterHasBeenReset : message + Environment.NewLine + Environment.NewLine + Properties.BaseModulesResources.KalmanFilterHasBeenReset,
                CloseButtonVisibility = Visibility.Collapsed
            }, "SlidingMessageBoxMessage");
        }

        #region Adas Members

        /// <summary>
        /// A second preview module (VCI2) is set only on the AdvancedRobotConfig page and only if
        /// such a module is loaded. A module dropped from preview gets UpdatePreview(null).
        /// </summary>
        private void OnDisplayPageChanged(PageId page)
        {
            var oldpreview2 = previewModule2;
            previewModule2 = ((page == PageId.AdvancedRobotConfig) ? RecordId.VCI2 : RecordId.Unknown);
            if (Modules?.FirstOrDefault(m => m.VbbId == previewModule2) == null)
                previewModule2 = RecordId.Unknown;
            if (oldpreview2 != RecordId.Unknown && oldpreview2 != previewModule2)
            {
                var canHubModule = Modules.FirstOrDefault(m => m.VbbId == oldpreview2);
                if (canHubModule != null)
                {
                    canHubModule.UpdatePreview(null);
                }
            }
        }

        private void OnPreviewModeChanged((RecordId selectedModule, ApiPreviewMode mode) obj)
        {
            // The old value is kept so the switch from needing GNSS to not needing it can be
            // detected.
            bool oldGnssRequired = PreviewGnssRequired;
            // GNSS data is needed only for a real-time preview of a module other than the GPS
            // module.
            PreviewGnssRequired = obj.mode == ApiPreviewMode.RealTime && obj.selectedModule != RecordId.GpsModule;
            // Off mode or an Unknown selection clears PreviewModule, and the timer then stops
            // restarting itself.
            PreviewModule = obj.selectedModule != RecordId.Unknown && obj.mode != ApiPreviewMode.Off ? obj.selectedModule : RecordId.Unknown;
            if (oldGnssRequired && !PreviewGnssRequired)
            {
                // Subscribers get an empty sign post list once GNSS data stops being fetched.
                Messenger.Default.Send(new List<ISignPost>());
            }
        }

        /// <summary>
        /// Only the IsBusy property name is acted on; any other name is ignored.
        /// </summary>
        private void OnSetProperty((string propertyName, bool value) data)
        {
            if (string.Equals(data.propertyName, nameof(IsBusy)))
                IsBusy = data.value;

        }

        /// <summary>
        /// Runs on each timer tick. It requests live data for every active preview source, fans the
        /// data out to the modules, and restarts the timer while a module is selected.
        /// </summary>
        private void PreviewTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Read once, so a mode change during the tick does not switch modules partway through.
            var moduleToPreview = PreviewModule;
            if (moduleToPreview != RecordId.Unknown)
            {
                // Even when Modules is null, the timer is still restarted below, so the preview
                // waits for the channels.
                if (Modules != null) // Wait until channels are configured
                {
                    // Requests are made in this order: selected module, GNSS, the CAN hub's second
                    // VCI, then previewModule2.
                    var modulesToCheck = new List<RecordId> { moduleToPreview };
                    if (PreviewGnssRequired)
                        modulesToCheck.Add(RecordId.GpsModule);
                    if (PreviewCanHubVci2Id != RecordId.Unknown)
                    {
                        modulesToCheck.Add(PreviewCanHubVci2Id);
                    }
                    if (previewModule2 != RecordId.Unknown)
                    {
                        modulesToCheck.Add(previewModule2);
                    }
                    var (success, returnedData) = Port.Api.GetLiveChannelData(modulesToCheck);
                    if (success)
                    {
                        var preview = Modules.First(m => m.VbbId == moduleToPreview);
                        if (preview != null)
                        {
                            if (PreviewCanHubVci2Id != RecordId.Unknown)
                            {
                                // For a CAN hub preview, the first and last returned blocks are
                                // joined into one list, matching the 16-and-above channel
                                // indexing.
                                List<float> canHubVciData = returnedData.First().liveData;
                                canHubVciData.AddRange(returnedData.Last().liveData);
                                preview.UpdatePreview(canHubVciData);
                            }
                            else
                            {
                                preview.UpdatePreview(returnedData.First(d => d.module == (moduleToPreview)).liveData);
                            }
                            if (previewModule2 != RecordId.Unknown)
                            {
                                var preview2 = Modules.First(m => m.VbbId == previewModule2);
                                preview2.UpdatePreview(returnedData.First(d => d.module == (previewModule2)).liveData);
                            }
                            if (PreviewGnssRequired)
                            {
                                var gpsApiModule = Modules.First(m => m.VbbId == RecordId.GpsModule);
                                gpsApiModule.UpdatePreview(returnedData.First(d => d.module == (RecordId.GpsModule)).liveData);
                                var signPosts = new List<ISignPost>();
                                // Sign posts are built only with at least a 2D fix.
                                if (gpsApiModule.Channels[(int)ApiGnssSubmoduleChannelIndex.FIX].LiveData.Value >= (double)ApiGnssChannelFixValue.Fix2D)
                                {
                                    // The first sign post marks the unit's own GNSS position.
                                    signPosts.Add(new SubjectZone(gpsApiModule.Channels[(int)ApiGnssSubmoduleChannelIndex.LAT].LiveData.Value, gpsApiModule.Channels[(int)ApiGnssSubmoduleChannelIndex.LON].LiveData.Value, Properties.BaseModulesResources.Subject));
                                    // Target info requires both Latdiff and Lngdiff channels on
                                    // the previewed module.
                                    bool gotTargetInfo = preview.Channels.Any(c => c.Name.StartsWith("Latdiff")) && preview.Channels.Any(c => c.Name.StartsWith("Lngdiff"));
                                    if (gotTargetInfo)
                                    {
                                        // Every matching status channel overwrites the flag, so
                                        // the last one found decides.
                                        foreach (var channel in preview.Channels.Where(c => c.Name.StartsWith(string.Format("Status-tg{0}", preview.GetTarget())))) //check if there is a Gps fix of the target.
                                            gotTargetInfo = channel.LiveData.Value >= (double)ApiGnssChannelFixValue.Fix2D;
                                        if (gotTargetInfo)
                                        {
                                            foreach (var channel in preview.Channels.Where(c => c.Name.StartsWith(string.Format("LkTime-tg{0}", preview.GetTarget()))))
                                            {
                                                if (channel.LiveData.Value == 0)
                                                {
                                                    // The link time must stay at zero for 2 seconds
                                                    // before the target is dropped. Any nonzero reading
                                                    // clears the countdown.
                                                    if (!AdasTargetPreiviewLinkTimeTimeout.HasValue) //Only start countdown timer to zero after link time is zero first time.
                                                        AdasTargetPreiviewLinkTimeTimeout = DateTime.Now.Ticks + TimeSpan.FromSeconds(2).Ticks;
                                                    if (DateTime.Now.Ticks >= AdasTargetPreiviewLinkTimeTimeout.Value)
                                                        gotTargetInfo = false;
                                                }
                                                else
                                                    AdasTargetPreiviewLinkTimeTimeout = null;
                                            }
                                        }
                                    }
                                    // Target markers are drawn only for APEX mobile modules 1 to
                                    // 4.
                                    if (gotTargetInfo && preview.VbbId is RecordId.APEXMobileModule1 or RecordId.APEXMobileModule2 or RecordId.APEXMobileModule3 or RecordId.APEXMobileModule4)
                                    {
                                        // The target position is the own latitude and longitude
                                        // plus the Latdiff and Lngdiff values. The label is tg1 to
                                        // tg4, taken from the module id.
                                        signPosts.Add(new SubjectZone(
                                        gpsApiModule.Channels[(int)ApiGnssSubmoduleChannelIndex.LAT].LiveData.Value + preview.Channels.First(c => c.Name.StartsWith("Latdiff")).LiveData.Value,
                                        gpsApiModule.Channels[(int)ApiGnssSubmoduleChannelIndex.LON].LiveData.Value + preview.Channels.First(c => c.Name.StartsWith("Lngdiff")).LiveData.Value,
                                        string.Format("tg{0}",
                                            preview.VbbId is RecordId.APEXMobileModule4 ? 4
                                            : preview.VbbId is RecordId.APEXMobileModule3 ? 3
                                            : preview.VbbId is RecordId.APEXMobileModule2 ? 2 : 1)));
                                    }

                                }
                                // With no fix the list stays empty and nothing is sent, so
                                // receivers keep their last sign posts.
                                if (signPosts.Count > 0)
                                {
                                    Messenger.Default.Send(signPosts);
                                }
                            }
                        }
                    }
                }
                // The timer is restarted here, after the work, so ticks do not overlap.
                PreviewTimer.Start();
            }

        }

        #endregion

        #region Melmevo Can

        /// <summary>
        /// Sends the changed settings to the device and, on success, updates the cache and marks
        /// the EEPROM for reload. Live preview is suspended for the write, and the robot mode
        /// settings are checked afterwards.
        /// </summary>
        private bool SetApiChannelInformation(RecordId moduleId, byte channelIndex, IVBoxApiChannel currentData, (ChannelRequests modifyType, List<object> modifyInfo) newInfo)
        {
            // With no flags set there is nothing to write, so this counts as success without
            // device traffic.
            if (newInfo.modifyType == 0)
                return true;
            IsUpdatingChannels = true;
            var result = false;
            ((IVBoxApi)this).SuspendLivePreview();
            var preview = Modules.FirstOrDefault(m => m.VbbId == moduleId);
            if (preview != null && preview.VbbId == moduleId && preview is VBoxApiCanHubModule canHub)
            {
                // CAN hub channels 0 to 15 go to the hub's own id; channel 18 goes to CanHubVci2
                // as channel 2.
                if (channelIndex < 16)
                {
                    UpdateChannel(moduleId, channelIndex);
                }
                else
                {
                    UpdateChannel(canHub.CanHubVci2, (byte)(channelIndex - 16));
                }
            }
            else
            {
                UpdateChannel(moduleId, channelIndex);

            }

            // Sets the shared result only if the target id is among the loaded modules; otherwise
            // result stays false.
            void UpdateChannel(RecordId moduleId, byte channelIndex)
            {
                if (Modules.Select(m => m.VbbId).Contains(moduleId)) //In case we are dealing with a can hub application and there are two can hub modules.
                {
                    result = Port.Api.SetChannelInformation(moduleId, channelIndex, newInfo.modifyType, newInfo.modifyInfo.ToArray());
                    if (result)
                        UpdateChannelCache(moduleId, channelIndex, currentData);
                }
            }

            if (result)
            {
                // Changing visibility changes how many channels are sent, so both count properties
                // are refreshed.
                if (newInfo.modifyType.HasFlag(ChannelRequests.VisibleChannel))
                {
                    RaisePropertyChanged(nameof(this.NumberOfChannelPairsBeingSentToDsp03));
                    RaisePropertyChanged(nameof(this.NumberOfChannelsBeingSentInNewCanSerialMessage));
                }
                ((IVBoxApi)this).ReloadEepromRequired = true;
            }

            ((IVBoxApi)this).ResumeLivePreview();
            IsUpdatingChannels = false;
            AreRobotModeSettingsStillOk(RobotSettingToCheck.CanModules);
            return result;
        }



        private void SetMelmevoCan_OnPreviewModuleChanged(bool wasExternal, bool isExternal)
        {
            if (!IsUpdatingChannels)
            {
            }
        }

        private void UpdateAvailableChannels((RecordId RecordId, VBoxApiChannelBase channel, ushort serialNumber, int moduleNumber) module)
        {
            // Runs on the UI dispatcher because it changes a Channels collection.
            Application.Current.Dispatcher.Invoke(() =>
             {
                 var channels = Modules.First(m => m.VbbId == module.RecordId).Channels;
                 // Only a front panel module that currently has exactly one channel is considered.
                 if (channels.Count == 1)
                 {
                     if (module.RecordId == RecordId.FrontPanel)
                     {
                         // The last character of the channel name is read as a digit; a name
                         // ending in '1' gives type 1, which replaces the channel with the full
                         // switch list.
                         var frontPanelType = channels[0].Name[channels[0].Name.Length - 1] - '0';
                         if (frontPanelType == 1)
                         {
                             channels.Clear();
                             foreach (var frontPanelSwitch in FrontPanelSwitchTypes.GetSwitchTypes())
                             {
                                 channels.Add(new FrontPanelSwitch(frontPanelSwitch, true));
                             }
                         }
                     }
                 }
             });
        }

        #endregion
    }
}
