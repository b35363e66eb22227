using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using System.Reflection;
using System.Xml.Serialization;
using Melmevo.DataSource;
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;
using Melmevo.CanPackage;
using Melmevo.Setup.ModulesContract.Interfaces;
using System.Windows;

namespace Melmevo.VBox.Setup
{
    public partial class RcfFile : BasePropertyChanged
    {
        /// <summary>
        /// Checks the module to ensure that the CANHub is valid and any external modules are allowed.
        /// </summary>
        private bool CheckExternalModuleConfigurationIsOK(MelmevoModule module, Melmevo.FileRoutines.RcfFile.RcfLoaded rcfLoaded, out string error)
        {
            var externalModuleSettings = rcfLoaded.ExternalModules;
            var internalVciSettings = rcfLoaded.InternalVciSettings;
            var modelValid = true;
            error = null;
            var canHubCanBusCommunicationSettings = rcfLoaded.CanSettings;
            RcfContainsCanHub = false;

            // Starts valid only when the RCF has no external modules. Any external list makes it
            // invalid until a rule below accepts it.
            modelValid = externalModuleSettings == null;

            var logTelemModule = module as ICanHub;
            IsCanHubPresent = logTelemModule != null && logTelemModule.CanHub.SerialNumber != null;
            var isCanHubV2Rcf = false;

            // Check for CANHub
            if (externalModuleSettings != null)
            {
                // Only the first hub entry found is used. Its Subtye decides whether the RCF was
                // saved for a v2 hub.
                foreach (var canHubSetting in externalModuleSettings.Where(m => m.UnitType == 100))
                {
                    RcfContainsCanHub = true;
                    isCanHubV2Rcf = canHubSetting.Subtye == 2;
                    break;
                }
            }

            if (RcfContainsCanHub)
            {
                var canHubV2Module = module as ICanHubV2;
                // The load is refused when the hub version of the RCF and the version of the
                // connected unit differ in either direction.
                if ((canHubV2Module != null && !isCanHubV2Rcf) || (canHubV2Module == null && isCanHubV2Rcf))   // Cannot use UnitType as v1 and v2 CAN Hubs have same unit type
                {
                    error = BaseModulesResources.CanHubSettingsIncompatibleWithVBOX + Environment.NewLine + BaseModulesResources.UnableToLoadConfigurationFile;
                    modelValid = false;
                }
            }

            // A hub is attached but the RCF has none, and a CAN bus configuration of 255 with CAN
            // output makes the file unusable.
            if (IsCanHubPresent && !RcfContainsCanHub && module is IVBoxCanOutput && canHubCanBusCommunicationSettings.CanBusConfiguration == 255)
            {
                error = BaseModulesResources.ConfigurationInvalidForCanHub + Environment.NewLine + BaseModulesResources.UnableToLoadConfigurationFile;
                modelValid = false;
            }

            // Only the invalid case with no specific error reaches here. An incompatibility error
            // set above is never overridden.
            if (!modelValid && string.IsNullOrEmpty(error))
            {
                error = BaseModulesResources.CanHubNotDetected + Environment.NewLine + BaseModulesResources.UnableToLoadConfigurationFile;

                if (IsCanHubPresent)
                {
                    // This only occurs if we are offline, as mains cant turn off here.
                    modelValid = true;  // OK. Serial number for RCF will be obtained when VBOX is switched to online - will force final check to be made for matching the RCF settings
                }
                else if (!RcfContainsCanHub)
                {
                    // It is fine to load the settings without a model if we don't have a CANHub model.
                    modelValid = true;
                }
                else
                {
                    // Its fine to load if its above the 32 channel limit, we can auto reconfigure for this.
                    // Unless we are an IMU or datalogger, they can only support 32 through the remap mechanism.
                    var sumOfChannels = 0;
                    // Counts enabled channels (bit 0x80) across every external module. More than
                    // 32 refuses the load.
                    foreach (var setting in externalModuleSettings)
                    {
                        foreach (var channel in setting.Data.Channels.Where(c => (c.Status & 0x80) == 0x80))
                        {
                            sumOfChannels++;
                        }
                    }
                    modelValid = sumOfChannels <= 32;

                    // Also for each external CAN module, is there more than 1 internal channels enabled.
                    if (modelValid && internalVciSettings.Count > 1)
                    {
                        var channelPresent = 0;
                        foreach (var internalVciExternalModule in internalVciSettings)
                        {
                            foreach (var channel in internalVciExternalModule.Data.Channels.Where(c => (c.Status & 0x80) == 0x80))
                            {
                                channelPresent++;
                                break;
                            }
                        }
                        modelValid = channelPresent < 2;
                    }
                }
            }
            return modelValid;
        }

        /// <summary>
        /// Sets all the can boards and their channels to IsBeingSentOverSerial and IsBeingLogged to false
        /// </summary>
        private void ClearAllCanStatusFlags(IList<CanBaseModule> modules)
        {
            foreach (var module in modules)
            {
                foreach (var channel in module.Channels)
                {
                    channel.IsBeingSentOverSerial = false;
                    channel.IsBeingLogged = false;
                }
            }
        }

        /// <summary>
        /// Adds each connected CAN module whose serial number matches an RCF module to the list of modules to configure.
        /// </summary>
        /// <param name="externalModuleSettings"></param>
        /// <param name="modules"></param>
        /// <param name="modulesToConfigure"></param>
        private void CheckRcfForMatchingUnitTypeAndSerialNumber(IList<RcfExternalModule> externalModuleSettings, IList<CanBaseModule> modules, IList<(int RcfSerialNumber, int VboxSerialNumber)> modulesToConfigure)
        {
            foreach (var rcfSetting in externalModuleSettings)
            {
                // If they match add a tuple saying serial number is already correct
                foreach (var module in modules.Where(c => c.ModuleStatus == ModuleStatus.Detected && c.SerialNumber == rcfSetting.SerialNumber))
                {
                    modulesToConfigure.Add((rcfSetting.SerialNumber, module.SerialNumber));
                }
            }
        }

        /// <summary>
        /// Loads the external modules. Modifies the serial number and its channels to make the channel mapping valid.
        /// For version 2 CAN Hubs & below this would allow the module to have comms to the module up to the 32 channel limit.
        /// V3 of the CAN Hub has no channel limit.
        /// </summary>
        /// <param name="module">The module we are trying to load the RCF settings into.</param>
        /// <param name="externalModuleMemoryDump">External modules supported by a VBox</param>
        /// <param name="externalModuleSettings">The list of setting for external modules.</param>
        /// <param name="internalVciSettings">The list of setting for internal VCI channels that are enabled.</param>
        private void LoadExternalModules(MelmevoModule module, List<RcfMemoryDump> logTelemMemoryDump, RcfMemoryDump externalModuleMemoryDump, List<RcfExternalModule> externalModuleSettings, List<RcfExternalModule> internalVciSettings, ref string externalModuleInformation, out List<Tuple<int, int>> channelMapping)
        {
            channelMapping = new List<Tuple<int, int>>();

            // With no external settings the caller gets an empty mapping, not null.
            if (externalModuleSettings == null)
            {
                return;
            }

            // Units on the API path load external modules by a separate routine and return no
            // channel mapping, so the mapping stays empty.
            if (module is IVBoxApi)
            {
                LoadExternalModulesVBoxApi(module as IVBoxApi, module as ISupportsMelmevoCanModules, externalModuleSettings, internalVciSettings, ref externalModuleInformation);
                return;
            }

            var modules = module.GetEepromDataAsByteList();

            var result = true;

            // Load the logging and telemetry settings.
            if (logTelemMemoryDump != null)
            {
                foreach (var memoryDump in logTelemMemoryDump)
                {
                    // Each dump is uploaded before it is copied into the local image. One failed
                    // upload stops the loop and skips all external-module work below.
                    if (!module.Port.UploadToUnit_StandardProtocol(memoryDump.Address, memoryDump.Data.ToList(), true))
                    {
                        result = false;
                        break;
                    }
                    var address = memoryDump.Address;
                    foreach (var byteVal in memoryDump.Data)
                    {
                        // The local image is indexed by absolute address, so a dump whose address
                        // plus length goes past the image size would throw here.
                        modules[address++] = byteVal;
                    }
                }
            }

            if (!result)
            {
                return;
            }

            // Status flags are cleared before any RCF module is applied, so channels the RCF does
            // not mention end up neither logged nor sent over serial.
            if (module is ISupportsMelmevoCanModules logTelemMem && externalModuleMemoryDump.Data != null)
            {
                ClearAllCanStatusFlags(logTelemMem.CanModules.Modules);

                var newCanConfig = externalModuleMemoryDump.Data != null ? logTelemMem.GetCanModuleConfiguration(externalModuleMemoryDump.Data) : null;
                var oldCanConfig = externalModuleMemoryDump.Data != null ? logTelemMem.GetCanModuleConfiguration(externalModuleMemoryDump.Data) : null;

                if (newCanConfig != null && newCanConfig.Length > 0)
                {
                    // Tuples hold (serial in the RCF, serial on the VBOX). Equal values mean the
                    // module needs no renaming, and only unequal pairs are rewritten into the
                    // channel table below.
                    var modulesToConfigure = new List<(int RcfSerialNumber, int VboxSerialNumber)>(externalModuleSettings.Count);

                    // Exact serial matches are added before the different-serial pass, so modules
                    // already present keep their own identity first.
                    CheckRcfForMatchingUnitTypeAndSerialNumber(externalModuleSettings, logTelemMem.CanModules.Modules, modulesToConfigure);
                    CheckRcfForMatchingUnitTypeAndDifferentSerialNumber(externalModuleSettings, logTelemMem.CanModules.Modules, modulesToConfigure);
                    CheckAllConnectedModulesHaveBeenConfigured(externalModuleSettings, logTelemMem.CanModules.Modules, modulesToConfigure, ref externalModuleInformation);

                    // True only when the RCF lists at least one internal VCI setting. The loops
                    // below clear it once one enabled internal channel has been handled, so only
                    // one internal module ever takes the hub serial.
                    var onlyOneInternalVciModuleChannelIsEnabled = internalVciSettings?.Count > 0;

                    // We will allow a user to save their RCF file with a CAN hub and a single external module serial number entered as 00000000. We will assume that module is internal.
                    // Change the serial number here in the RCF object so it's only used once we know our connection is valid.
                    // This will not hurt a matching if the module appears before the CAN hub as now its the CAN hub serial number is in the channel data regardless of its status.
                    if (onlyOneInternalVciModuleChannelIsEnabled)
                    {
                        // Serial zero is skipped here. A zero entry is treated by the later pass
                        // over the old configuration instead.
                        foreach (var setting in internalVciSettings.Where(s => s.SerialNumber != 0))
                        {
                            var value = setting;
                            // Bit 0x80 of Status marks an enabled channel. Only the first enabled
                            // channel is needed to pick out the module, hence the break.
                            foreach (var channel in value.Data.Channels.Where(c => (c.Status & 0x80) == 0x80))
                            {
                                onlyOneInternalVciModuleChannelIsEnabled = false;

                                for (int moduleIndex = 0; moduleIndex < newCanConfig.Length; moduleIndex++)
                                {
                                    // Both copies are renamed together so that the channel mapping
                                    // built after upload still finds these slots through the hub
                                    // serial.
                                    if (newCanConfig[moduleIndex].SerialNumber == value.SerialNumber)
                                    {
                                        // Found the channels on the Can Hub modules that matches up with the one on the external module.
                                        newCanConfig[moduleIndex].SerialNumber = module.SerialNumber;
                                        oldCanConfig[moduleIndex].SerialNumber = module.SerialNumber;
                                    }
                                }
                                break;
                            }
                        }
                    }

                    if (onlyOneInternalVciModuleChannelIsEnabled)
                    {
                        bool found = false;
                        // Reached only when no non-zero internal VCI setting had an enabled
                        // channel. The first non-zero serial that is absent from the RCF modules
                        // and passes the serial check takes the hub serial, and the loop then
                        // stops.
                        foreach (var lc in oldCanConfig.Where(lc => lc.SerialNumber != 0))
                        {
                            found = false;
                            foreach (var setting in externalModuleSettings)         // Loop through the external modules to see if it is import to us
                            {
                                if (lc.SerialNumber == setting.SerialNumber)
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found && Helper.IsSerialNumberValid((uint)lc.SerialNumber, out _))      // The serial number is in the range that could be a valid CAN module serial. This means that the module is connected to a CAN hub v3
                            {
                                for (int moduleIndex = 0; moduleIndex < newCanConfig.Length; moduleIndex++)
                                {
                                    if (newCanConfig[moduleIndex].SerialNumber == lc.SerialNumber)
                                    {
                                        // Found the channels on the Can Hub modules that matches up with the one on the external module.
                                        newCanConfig[moduleIndex].SerialNumber = module.SerialNumber;
                                        oldCanConfig[moduleIndex].SerialNumber = module.SerialNumber;
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // Now change the serial numbers in the RCF ones so they match the RCF model.
                    foreach (var moduleData in modulesToConfigure.Where(c => c.RcfSerialNumber != c.VboxSerialNumber))
                    {
                        for (var i = 0; i < newCanConfig.Length; i++)
                        {
                            if (newCanConfig[i].SerialNumber == moduleData.RcfSerialNumber)
                            {
                                newCanConfig[i].SerialNumber = moduleData.VboxSerialNumber;
                            }
                        }
                    }

                    // The bytes written to the unit are also copied into the local EEPROM image at
                    // the same address, so the rebuilt model matches the device without reading it
                    // back.
                    var canModuleConfigAsBytes = logTelemMem.GetCanModuleConfigurationAsByteArray(newCanConfig);

                    if (module.Port.UploadToUnit_StandardProtocol(externalModuleMemoryDump.Address, canModuleConfigAsBytes.ToList(), true))
                    {
                        // Reload the memory dump with the new data.
                        var mem = externalModuleMemoryDump.Address;
                        foreach (var byteVal in canModuleConfigAsBytes)
                        {
                            modules[mem++] = byteVal;
                        }

                        // The model is rebuilt and the bus rescanned before settings are applied.
                        // The CanModules list is then looked up by the VBOX serial.
                        module.ReCreateModel(modules);
                        module.ScanCanBus(true, false);
                        foreach (var moduleData in modulesToConfigure)
                        {
                            foreach (var canModule in logTelemMem.CanModules.Modules.Where(m => m.SerialNumber == moduleData.VboxSerialNumber))
                            {
                                // Take that module and load in the RCF settings
                                foreach (var setting in externalModuleSettings.Where(x => x.SerialNumber == moduleData.RcfSerialNumber))
                                {
                                    ConfigureModule(canModule as CanModule, setting.Data);
                                }
                            }
                        }

                        //serial number and the new channel numbers reassigned, save a channel mapping list.
                        // RcfSettings contains all the default settings for all the modules installed on the VBOX(not just the connected ones), containing them in order they are installed)
                        var newGetCanModuleConfiguration = logTelemMem.GetCanModuleConfiguration();
                        for (var i = 0; i < oldCanConfig.Length; i++)
                        {
                            // A zero serial marks an empty slot. It maps to itself, so empty slot
                            // 3 gives (35, 35).
                            if (oldCanConfig[i].SerialNumber == 0)
                            {
                                // no module installed for this channel
                                channelMapping.Add(new Tuple<int, int>(i + 32, i + 32));
                                continue;
                            }

                            var found = false;
                            // The first pass follows the RCF-to-VBOX serial pairs, and a slot
                            // counts as matched only when the channel number also agrees.
                            foreach (var rcfSetting in modulesToConfigure.Where(j => j.RcfSerialNumber == oldCanConfig[i].SerialNumber))
                            {
                                for (var j = 0; j < newGetCanModuleConfiguration.Length; j++)
                                {
                                    if (newGetCanModuleConfiguration[j].SerialNumber == rcfSetting.VboxSerialNumber &&
                                        oldCanConfig[i].ChannelNumber == newGetCanModuleConfiguration[j].ChannelNumber)
                                    {
                                        //found modulenumber and channel number
                                        channelMapping.Add(new Tuple<int, int>(i + 32, j + 32));
                                        found = true;
                                        break;
                                    }

                                }
                                if (found)
                                {
                                    break;
                                }
                            }
                            // If no pair moved this slot, the new configuration is searched for
                            // the same serial and channel. This covers modules whose serial was
                            // left as it was.
                            if (!found)
                            {
                                //RcfSettings has a module not connected now, find the connected module.
                                for (var j = 0; j < newCanConfig.Length; j++)
                                {
                                    if (newGetCanModuleConfiguration[j].SerialNumber == oldCanConfig[i].SerialNumber &&
                                        oldCanConfig[i].ChannelNumber == newGetCanModuleConfiguration[j].ChannelNumber)
                                    {
                                        //found modulenumber and channel number
                                        channelMapping.Add(new Tuple<int, int>(i + 32, j + 32));
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load a VBOX /IMU04 GPS settings.
        /// </summary>
        /// <param name="module">The module to load the GPS settings into.</param>
        /// <param name="gpsSettings">The GPS settings to load.</param>
        /// <param name="sectionsNotLoaded">Version differences may mean some sections of a GPS settings may not be loaded in.</param>
        private void LoadGps(MelmevoModule module, RcfGpsSettings gpsSettings, ref StringBuilder sectionsNotLoaded, bool isAdasUnit)
        {
            if (module is IGpsEngine gps)
            {
                if (module is IKalmanFilter kalmanFilter && kalmanFilter.KalmanFilter != null)
                {
                    // LoadingRcfData brackets the bulk update and is cleared at the end. An
                    // exception in between leaves it set.
                    kalmanFilter.KalmanFilter.LoadingRcfData = true;

                    kalmanFilter.KalmanFilter.VelocityLevel = gpsSettings.KalmanFilter.VelocityLevel;
                    kalmanFilter.KalmanFilter.PositionLevel = gpsSettings.KalmanFilter.PositionLevel;

                    // The IMU filter is set up again only when the enabled state really changes,
                    // which avoids resetting it needlessly.
                    if (kalmanFilter.KalmanFilter.IsImuInUse != gpsSettings.ImuLeverArm.IsEnabled)
                    {
                        kalmanFilter.KalmanFilter.IsImuInUse = gpsSettings.ImuLeverArm.IsEnabled;
                        module.SetupImuKalmanFilter(gpsSettings.ImuLeverArm.IsEnabled, true);
                    }

                    if (module is IRobotBlend)
                    {
                        (module as IRobotBlend).RobotBlend = gpsSettings.RobotBlendEnabled;
                    }

                    // Lever arm and roof mount changes are marshalled to the WPF dispatcher when
                    // an application exists. Without one, as in a non-UI host, they run on the
                    // calling thread.
                    var dispatcher = Application.Current != null && Application.Current.Dispatcher != null ? Application.Current.Dispatcher : null;

                    if (dispatcher != null)
                    {
                        dispatcher.Invoke(() => LoadImuLeverArmOptions(kalmanFilter.KalmanFilter.ImuLeverArmCorrection, gpsSettings.ImuLeverArm));
                    }
                    else
                    {
                        LoadImuLeverArmOptions(kalmanFilter.KalmanFilter.ImuLeverArmCorrection, gpsSettings.ImuLeverArm);
                    }

                    if (kalmanFilter.KalmanFilter.RoofMountOptions != null)
                    {
                        kalmanFilter.KalmanFilter.RoofMountOptions.IsInUse = gpsSettings.RoofMount.LeverArmOffsets.IsEnabled;

                        // Reading IsInUse back after setting it shows whether the unit accepted
                        // the value. A mismatch is reported as a section not loaded.
                        if (kalmanFilter.KalmanFilter.RoofMountOptions.IsInUse != gpsSettings.RoofMount.LeverArmOffsets.IsEnabled)
                        {
                            sectionsNotLoaded.AppendLine(BaseModulesResources.ImuRoofMountEnabledNotSetNoIMU04);
                        }

                        if (dispatcher != null)
                        {
                            dispatcher.Invoke(() => LoadRoofMountLeverArmOptions(kalmanFilter.KalmanFilter.RoofMountOptions, gpsSettings.RoofMount, isAdasUnit));
                        }
                        else
                        {
                            LoadRoofMountLeverArmOptions(kalmanFilter.KalmanFilter.RoofMountOptions, gpsSettings.RoofMount, isAdasUnit);
                        }
                    }
                    else
                    {
                        sectionsNotLoaded.AppendLine(BaseModulesResources.RoofMountOptionsNotLoaded);
                    }

                    kalmanFilter.KalmanFilter.LoadingRcfData = false;
                }

                if (!isAdasUnit)
                {
                    if (gps.Gps.SupportsOptimisation)
                    {
                        // A stored optimisation value that equals none of the three dynamics
                        // values leaves the current optimisation unchanged, with no report.
                        if (gpsSettings.Optimisation == gps.Gps.HighDynamics)
                        {
                            gps.Gps.Optimisation = GpsOptimisation.High;
                        }
                        else if (gpsSettings.Optimisation == gps.Gps.MediumDynamics)
                        {
                            gps.Gps.Optimisation = GpsOptimisation.Medium;
                        }
                        else if (gpsSettings.Optimisation == gps.Gps.LowDynamics)
                        {
                            gps.Gps.Optimisation = GpsOptimisation.Low;
                        }
                    }
                }

                if (module is IElevationMask)
                {
                    (module as IElevationMask).ElevationMask = gpsSettings.ElevationMask;
                }

                if (module is ICurrentUniversalLeapSeconds leapSeconds)
                {
                    leapSeconds.CurrentUniversalLeapSecond = (int)gpsSettings.TimeOffset;
                }

                // Stays null when the stored DGPS code is not available on this receiver. The mode
                // is then left as it is and reported as not loaded.
                DgpsMode? mode = null;

                // Set the DGPS mode.
                if (!isAdasUnit && gps.Gps.Dgps != null)
                {
                    switch (gpsSettings.DgpsMode)
                    {
                        // Unknown codes fall back to Off, if the receiver offers it.
                        default:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.Off))
                            {
                                mode = DgpsMode.Off;
                            }
                            break;
                        case 1:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.Melmevo))
                            {
                                mode = DgpsMode.Melmevo;
                            }
                            else if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.MelmevoWay))
                            {
                                mode = DgpsMode.MelmevoWay;
                            }
                            break;
                        // Code 2 prefers RTCM and falls back to RTCM v3. Code 9 asks for RTCM v3
                        // directly.
                        case 2:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.Rtcm))
                            {
                                mode = DgpsMode.Rtcm;
                            }
                            else if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.RtcmV3))
                            {
                                mode = DgpsMode.RtcmV3;
                            }
                            break;
                        case 3:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.Serial))
                            {
                                mode = DgpsMode.Serial;
                            }
                            break;
                        case 4:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.Crane))
                            {
                                mode = DgpsMode.Crane;
                            }
                            break;
                        case 5:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.Coast))
                            {
                                mode = DgpsMode.Coast;
                            }
                            break;
                        case 6:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.Neubad))
                            {
                                mode = DgpsMode.Neubad;
                            }
                            break;
                        case 7:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.Ntrip))
                            {
                                mode = DgpsMode.Ntrip;
                            }
                            break;
                        case 8:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.NtripSerial))
                            {
                                mode = DgpsMode.NtripSerial;
                            }
                            break;
                        case 9:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.RtcmV3))
                            {
                                mode = DgpsMode.RtcmV3;
                            }
                            break;
                        case 10:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.CanNtrip))
                            {
                                mode = DgpsMode.CanNtrip;
                            }
                            break;
                        case 11:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.NtripBale))
                            {
                                mode = DgpsMode.NtripBale;
                            }
                            break;
                        case 12:
                            if (gps.Gps.Dgps.AvailableModes.Contains(DgpsMode.NtripDualFreq))
                            {
                                mode = DgpsMode.NtripDualFreq;
                            }
                            break;
                    }

                    if (mode != null)
                    {
                        gps.Gps.Dgps.Mode = mode.Value;
                    }
                    else
                    {
                        sectionsNotLoaded.AppendLine(BaseModulesResources.DgpsModeNotLoaded);
                    }

                    // The baud rate is applied only when the stored number is a defined
                    // DgpsBaudRate value. Other values keep the current rate, with no report.
                    if (gps.Gps.Dgps.BaudRate != null && Enum.IsDefined(typeof(DgpsBaudRate), (DgpsBaudRate)gpsSettings.BaudRate))
                    {
                        gps.Gps.Dgps.BaudRate = (DgpsBaudRate)gpsSettings.BaudRate;
                    }
                }
            }
        }

        private void LoadImuLeverArmOptions(ImuLeverArmOffsets imuLeverArmCorrection, RcfImuLeverArmSettings settings)
        {
            // The sign of the stored offset gives the direction and the magnitude is stored on its
            // own. For example, -0.25 becomes Below 0.25 and 0.3 becomes Above 0.3. Zero is read
            // as Below for vertical offsets and as Ahead or Right for the other two.
            imuLeverArmCorrection.AboveBelow = settings.AboveBelow > 0 ? LeverArmAboveBelow.Above : LeverArmAboveBelow.Below;
            imuLeverArmCorrection.AboveBelowValue = Math.Abs(settings.AboveBelow);
            imuLeverArmCorrection.AheadBehind = settings.AheadBehind < 0 ? LeverArmBehindAhead.Behind : LeverArmBehindAhead.Ahead;
            imuLeverArmCorrection.AheadBehindValue = Math.Abs(settings.AheadBehind);
            imuLeverArmCorrection.RightLeft = settings.LeftRight < 0 ? LeverArmRightLeft.Left : LeverArmRightLeft.Right;
            imuLeverArmCorrection.RightLeftValue = Math.Abs(settings.LeftRight);
        }

        private void LoadRoofMountLeverArmOptions(ImuRoofMount roofMount, RcfRoofMountSettings settings, bool isAdasUnit)
        {
            roofMount.LeverArmOffset.AboveBelow = settings.LeverArmOffsets.AboveBelow > 0 ? LeverArmAboveBelow.Above : LeverArmAboveBelow.Below;
            roofMount.LeverArmOffset.AboveBelow = settings.LeverArmOffsets.AboveBelow > 0 ? LeverArmAboveBelow.Above : LeverArmAboveBelow.Below;
            roofMount.LeverArmOffset.AboveBelowValue = Math.Abs(settings.LeverArmOffsets.AboveBelow);
            roofMount.LeverArmOffset.AheadBehind = settings.LeverArmOffsets.AheadBehind < 0 ? LeverArmBehindAhead.Behind : LeverArmBehindAhead.Ahead;
            roofMount.LeverArmOffset.AheadBehindValue = Math.Abs(settings.LeverArmOffsets.AheadBehind);
            roofMount.LeverArmOffset.RightLeft = settings.LeverArmOffsets.LeftRight < 0 ? LeverArmRightLeft.Left : LeverArmRightLeft.Right;
            roofMount.LeverArmOffset.RightLeftValue = Math.Abs(settings.LeverArmOffsets.LeftRight);

            // The ADAS low-dynamics flag is copied only for units that are not ADAS units.
            if (!isAdasUnit)
            {
                roofMount.IsAdasLowDynamicsMode = settings.IsAdasLowDynamicsMode;
            }
        }

        /// <summary>
        /// Loads VBOX/IMU04 A to D settings into the module
        /// </summary>
        /// <param name="module">The module to inject A to D settings into</param>
        /// <param name="a2dSettings">The A to D settings to inject</param>
        private void LoadInternalAtoD(MelmevoModule module, RcfAtoDSettings a2dSettings)
        {
            if (module is IVBoxApi vboxApi)
            {
                //VBOX IV, where the A2D unit is a CAN module
                var analogCanModule = vboxApi.Modules.First(m => m.VbbId == MelmevoDataFile.VbbFile.RecordId.AnalogueInputBoard);

                // The loop runs over the module's channels and indexes the RCF list by the same
                // position, so the RCF must have at least as many channels. Channels that cannot
                // be used are skipped without being written.
                for (int i = 0; i < analogCanModule.Channels.Count; i++)
                {
                    // Only apply rcf info if the channel is usable.
                    if (!analogCanModule.Channels[i].IsUsable)
                    {
                        continue;
                    }
                    analogCanModule.Channels[i].Name = a2dSettings.AtoDChannels[i].Name;
                    analogCanModule.Channels[i].Units = a2dSettings.AtoDChannels[i].Units;
                    analogCanModule.Channels[i].Scale = a2dSettings.AtoDChannels[i].Scale;
                    analogCanModule.Channels[i].Offset = a2dSettings.AtoDChannels[i].Offset;
                    // On this path the logged flag from the RCF drives sending over CAN.
                    analogCanModule.Channels[i].IsBeingSentOverCan = a2dSettings.AtoDChannels[i].IsBeingLogged;
                    analogCanModule.Channels[i].IsBeingSentOverSerial = a2dSettings.AtoDChannels[i].IsBeingSentOverSerial;
                    analogCanModule.WriteSettings();
                }
            }
            else if (module is IInternalAnalogueToDigital)
            {
                //The A2D is not a CAN module, where the model is a single unit.
                var inMod = module as IInternalAnalogueToDigital;
                // Here the loop runs over the RCF channels instead. Extra RCF channels beyond the
                // unit's count are ignored.
                for (var i = 0; i < a2dSettings.AtoDChannels.Count; i++)
                {
                    // Only apply if the channel exists.
                    if (i >= inMod.InternalAnalogueToDigital.Channels.Count)
                    {
                        continue;
                    }
                    inMod.InternalAnalogueToDigital.Channels[i].Name = a2dSettings.AtoDChannels[i].Name;
                    inMod.InternalAnalogueToDigital.Channels[i].Units = a2dSettings.AtoDChannels[i].Units;
                    inMod.InternalAnalogueToDigital.Channels[i].Scale = a2dSettings.AtoDChannels[i].Scale;
                    inMod.InternalAnalogueToDigital.Channels[i].Offset = a2dSettings.AtoDChannels[i].Offset;
                    inMod.InternalAnalogueToDigital.Channels[i].IsBeingLogged = a2dSettings.AtoDChannels[i].IsBeingLogged;
                    inMod.InternalAnalogueToDigital.Channels[i].IsBeingSentOverSerial = a2dSettings.AtoDChannels[i].IsBeingSentOverSerial;
                }
            }

            // High-speed logging is applied for any logging unit, whichever analogue path was
            // taken above.
            if (module is ILogging vboxMod)
            {
                //A2D section doesn't use a CAN device.
                if (vboxMod.LogOptions?.HighSpeedLogging != null)
                {
                    vboxMod.LogOptions.HighSpeedLogging.IsActive = a2dSettings.IsHighSpeedLogging;
                }
            }
        }
    }
}
