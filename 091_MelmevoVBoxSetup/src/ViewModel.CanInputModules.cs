/*
 * Matches the modules and channel lists read from a settings file, each held as a module-info byte
 * array plus one byte array per channel, against the modules found on the unit, and sends CAN
 * input channel definitions to the unit through Port.Api. The matching methods fill a shared
 * dictionary keyed by the unit module's VbbId; where a match is ambiguous, they show a selection
 * dialog on the UI dispatcher. CheckAllModulesHaveBeenConfigured and GetModuleInfo then read that
 * dictionary to report settings that were not applied, so their report only reflects matches made
 * before they run. The CAN hub serial number decides how CAN channels are described and counted,
 * and how many channel pairs may go to the DSP-03. The remaining members are lazily created
 * settings objects and change-notifying counters.
 */
namespace Melmevo.VBox.Setup
{
    #region Using
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;

    using GalaSoft.MvvmLight.Messaging;

    using Microsoft.Win32;

    using Melmevo.Adas;
    using Melmevo.Comms.Serial;
    using Melmevo.Comms.Serial.ComPort;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol;
    using Melmevo.Comms.Serial.Properties;
    using Melmevo.Core;
    using Melmevo.Core.Win;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
    using Melmevo.Overlays;
    using Melmevo.Setup.Eeprom;
    using Melmevo.Setup.ModulesBase;
    using Melmevo.Utilities;
    using Melmevo.Utilities.Win;
    using Melmevo.Wpf.Utilities;

    using VBoxFileSettings;

    using MelmevoModuleAttribute = Melmevo.VBox.Setup.MelmevoModuleAttribute;
    using FileRoutines = Melmevo.FileRoutines.FileRoutines;
    using MelmevoSettingsFiles = Melmevo.FileRoutines.MelmevoSettingsFiles;

    #endregion

    #region VBox4 module

    /// <summary>
    /// ViewModel class for VBox4
    /// </summary>
    public partial class ViewModel : VBoxModule, IAdasV2, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode,
                           IDualAntenna, IElevationMask, IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi,
                           IOutputConfigure, ISupportsPitchRollCalibration, IRealTimeClock, ISupportsRestoreLastConfiguration,
                           ISupportsInternalA2DCalibration, IVBoxApi, IVehicleDataBase, IRobotBlend,
                           ISupportsReadOnlyModules, IRobotSetup, ISupportsReloadEepromV2,
                           IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region Fields

        /// <summary>
        /// Finds at most one internal CAN input record, by its first byte, and one external record
        /// with unit type 35 and exactly 32 channels. It sends their channel lists with
        /// SetChannelInformation and returns the Item1 flag of the last call made.
        /// </summary>
        private bool RecreateCanInputModules(List<(byte[], List<byte[]>)> rsfModules, ref string errorMsg, ref string externalModuleInfo)
        {
            // Starts as true, so a file with neither record sends nothing and reports success.
            var success = true;
            // FirstOrDefault yields the default tuple, with null items, when nothing matches; the
            // later checks compare against that default.
            var internalCanInput = rsfModules.FirstOrDefault(
                           m => m.Item1[0] == (byte)RecordId.Arinc429StandardChannels);

            // The count of exactly 32 matters, because the CAN hub branch below splits these
            // channels into two sets of 16.
            var externalCanInput = rsfModules.FirstOrDefault(
                m =>
                ((RecordId)m.Item1[0]).IsExternalModule()
                && MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(m.Item1, false) == 35
                && m.Item2.Count == 32);

            // Taken when this object is an ICanHubV2 whose CanHub or serial number is null.
            // Because of the null-conditional, a null CanHub also gives null here and takes this
            // branch. Any other case goes to the else branch.
            if (this is ICanHubV2 canHub && canHub.CanHub?.SerialNumber == null)
            {
                // Early version of CAN Hub, no serial number available;
                // replicate the same channel configuration sent to the CAN hub on all channel sets in
                // case the user has swapped the internal analog card for an external CAN input
                if (internalCanInput != default((byte[], List<byte[]>)))
                {
                    // The internal record wins. The external record is used only when no internal
                    // record exists, and all of its channels go under the same record id with
                    // offset 0.
                    var sr = Port.Api.SetChannelInformation(
                        RecordId.Arinc429StandardChannels,
                        internalCanInput.Item2.Select(c => VBoxApiChannelBase.FromRsfSettingsObject(RecordId.Arinc429StandardChannels, c, 0)).ToList(),
                        ChannelRequests.Reserved);
                    success = sr.Item1;
                }
                else if (externalCanInput != default((byte[], List<byte[]>)))
                {
                    var sr = Port.Api.SetChannelInformation(
                        RecordId.Arinc429StandardChannels,
                        externalCanInput.Item2.Select(c => VBoxApiChannelBase.FromRsfSettingsObject(RecordId.Arinc429StandardChannels, c, 0)).ToList(),
                        ChannelRequests.Reserved);
                    success = sr.Item1;
                }
            }
            else
            {
                // Unlike the branch above, both records may be sent here: first the internal one,
                // then the external one.
                if (internalCanInput != default((byte[], List<byte[]>)))
                {
                    var sr = Port.Api.SetChannelInformation(
                        RecordId.Arinc429StandardChannels,
                        internalCanInput.Item2.Select(c => VBoxApiChannelBase.FromRsfSettingsObject(RecordId.Arinc429StandardChannels, c, 0)).ToList(),
                        ChannelRequests.Reserved);
                    success = sr.Item1;
                }

                // The external set is attempted only if the internal send, when one was made,
                // succeeded.
                if (success && externalCanInput != default((byte[], List<byte[]>)))
                {
                    // A CAN hub is recognised by the high byte of UnitType, so any unit type from
                    // 0x6400 to 0x64FF counts, since 0x64 is 100.
                    var canHubModule = Modules.FirstOrDefault(m => m.UnitType >> 8 == 100);
                    // With no hub, canHubModule is null and the shifted value is null too, so the
                    // comparison is false and nothing is sent for the external record.
                    if (canHubModule?.UnitType >> 8 == 100) // there is a CAN hub
                    {
                        // If no VBoxApiCanHubModule is in Modules, or its VbbId is NotSet, the
                        // EEPROM write command runs before the channel sets are sent.
                        var canHubInModulesToConfigureExists = Modules.FirstOrDefault(m => m is VBoxApiCanHubModule);
                        if (canHubInModulesToConfigureExists == null || canHubInModulesToConfigureExists.VbbId == RecordId.NotSet)
                        {
                            // found a CAN hub in the rsf file - make sure it will be sent to the unit as well 
                            this.WriteEepromSettingsToUnit.Execute(true);

                        }

                        // Channels 1 to 16 go to the record id one above the hub's VbbId, and
                        // channels 17 to 32 to the id two above it. For a hub at VbbId n, the sets
                        // go to n+1 and n+2. The Select is lazy and is only evaluated by ToList at
                        // the send.
                        var canModuleTypeOneDefiniton = externalCanInput.Item2.Take(16).Select(
                            c => VBoxApiChannelBase.FromRsfSettingsObject(
                                (RecordId)(canHubModule.VbbId + 1),
                                c,
                                0));

                        // Passes -16 as the offset argument, the shift of ids by 16 that the
                        // inline note gives, so that channel records 17 to 32 are built for the
                        // second set.
                        var canModuleTypeTwoDefiniton = externalCanInput.Item2.Skip(16).Take(16).Select(
                            c => VBoxApiChannelBase.FromRsfSettingsObject(
                                (RecordId)(canHubModule.VbbId + 2),
                                c,
                                -1 * 16 /* we need to shift ids by 16 */));

                        var sr = Port.Api.SetChannelInformation((RecordId)(canHubModule.VbbId + 1), canModuleTypeOneDefiniton.ToList(), ChannelRequests.Reserved);
                        success = sr.Item1;
                        if (success)
                        {
                            // The second set is sent only when the first call reported success;
                            // otherwise the first failure is returned.
                            sr = Port.Api.SetChannelInformation((RecordId)(canHubModule.VbbId + 2), canModuleTypeTwoDefiniton.ToList(), ChannelRequests.Reserved);
                            success = sr.Item1;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Selects external file records whose unit type is not 0x4000, 0x4001, 35 or 0x8101 and
        /// for which IsDevice is true for a Device built from the record id, unit type and serial
        /// number. Every unit module with the same unit type is then mapped to that record.
        /// </summary>
        private void CheckFileSettingsForMatchingExternalModule(List<(byte[], List<byte[]>)> rsfModules, Dictionary<RecordId, (byte[], List<byte[]>)> modulesToConfigure)
        {
            var matchingModules = rsfModules.Where(
                    setting => ((RecordId)setting.Item1[0]).IsExternalModule() &&
                    MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(setting.Item1, false) != 0x4000 &&  // not VBox Bluetooth
                    MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(setting.Item1, false) != 0x4001 &&  // not VBox Bluetooth Logger
                    MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(setting.Item1, false) != 35 &&      // not NmeaOut
                    MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(setting.Item1, false) != 0x8101 &&  // not CAN Hub
                    IsDevice(
                        new Device(setting.Item1[0],
                            MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(setting.Item1, false),
                            MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(setting.Item1))
                        )
                    );

            foreach (var matchingModule in matchingModules)
            {
                // assuming there is only one configurable module like this
                foreach (var moduleToConfigure in Modules.Where(m => m.UnitType == MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(matchingModule.Item1, false)))
                {
                    // Dictionary.Add throws if the VbbId is already a key, so a unit module must
                    // not be matched by two file records here or by an earlier step.
                    modulesToConfigure.Add(moduleToConfigure.VbbId, matchingModule);
                }
            }
        }

        /// <summary>
        /// For each external file record other than types 0x4000 and 0x4001, collects the unit
        /// modules of the same unit type whose serial number differs. One contender with one
        /// possible setting is mapped directly; otherwise the user chooses. For example, a file
        /// record of type T with serial 100 and a single unit module of type T with serial 200 maps
        /// VbbId 200 to that record, provided no unit module has serial 100 and the file holds no
        /// other unmatched T record.
        /// </summary>
        private void CheckFileSettingsForMatchingUnitTypeAndDifferentSerialNumber(List<(byte[], List<byte[]>)> rsfModules, Dictionary<RecordId, (byte[], List<byte[]>)> modulesToConfigure)
        {
            var contenders = new List<(RecordId, ushort, int)>();
            foreach (var rsfModule in rsfModules.Where(
                m =>
                ((RecordId)m.Item1[0]).IsExternalModule()
                && MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(m.Item1, false) != 0x4000 // not VBox Bluetooth
                && MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(m.Item1, false) != 0x4001 // not VBox Bluetooth Logger
                ))
            {
                foreach (var vBoxApiModule in Modules.Where(m => m.UnitType == MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(rsfModule.Item1, false) && m.SerialNumber != MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(rsfModule.Item1)))
                {
                    contenders.Add((
                        (RecordId)vBoxApiModule.VbbId,
                        vBoxApiModule.UnitType,
                        vBoxApiModule.SerialNumber));
                }

                // The contender list is cleared at the end of each pass, so this count covers only
                // the current file record.
                if (contenders.Count == 1)
                {
                    // only one candiate; no choice
                    var possibleSettings = rsfModules.Where(s => MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(s.Item1, false) == contenders[0].Item2 && !Modules.Any(m => m.SerialNumber == MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(s.Item1))).ToList();
                    if (possibleSettings.Count == 1)
                    {
                        modulesToConfigure.Add(contenders[0].Item1, possibleSettings[0]);
                    }
                    else
                    {
                        // Reached with zero or several possible settings. With zero, the dialog is
                        // shown with an empty list.
                        LetUserSelectSettingsFromOneContender(contenders[0], possibleSettings, modulesToConfigure);
                    }
                }
                else if (contenders.Count > 1)
                {
                    LetUserSelectSettingsFromMutipleContenders(contenders, rsfModule, modulesToConfigure);
                }

                contenders.Clear();
            }
        }

        /// <summary>
        /// Runs entirely through UiDispatcher.Invoke, so the dialog is shown on the UI thread. One
        /// entry is built per contender and channel, and the chosen contender's VbbId is mapped to
        /// the whole file record.
        /// </summary>
        private void LetUserSelectSettingsFromMutipleContenders(List<(RecordId, ushort, int)> contenders, (byte[], List<byte[]>) rsfModule, Dictionary<RecordId, (byte[], List<byte[]>)> modulesToConfigure)
        {
            UiDispatcher.Invoke(() =>
            {
                var numberOfChannels = 0;
                var vbboxChannelDefinition = new List<string>();

                // Builds a description for each file channel. The channel class depends on the
                // record id: a standard VBOX channel, a CAN input channel, or a generic API
                // channel.
                foreach (var rsfChannelInfo in rsfModule.Item2)
                {
                    VBoxApiChannelBase channel;
                    if (((RecordId)rsfModule.Item1[0]).IsStandardVBox())
                    {
                        channel = new StandardVBoxChannel(StandardChannels, rsfChannelInfo, 0);
                    }
                    else if (((RecordId)rsfModule.Item1[0]).IsInternalCanInput())
                    {
                        channel = new CanInputChannel((RecordId)rsfModule.Item1[0], rsfChannelInfo, 0);
                    }
                    else
                    {
                        channel = new VBoxApiChannel<VBoxApiModule>((RecordId)rsfModule.Item1[0], rsfChannelInfo, 0);
                    }

                    vbboxChannelDefinition.Add(channel.GetDescription());
                    numberOfChannels++;
                }

                var availableUnits = new List<string>();
                foreach (var contender in contenders)
                {
                    for (var i = 0; i < numberOfChannels; i++)
                    {
                        // Compares only with the channel just before it. With descriptions A, A,
                        // B, entries are made for channels 1 and 3.
                        if (i > 0 && vbboxChannelDefinition[i] == vbboxChannelDefinition[i - 1])
                        {
                            continue; // this was sent to hub; so the definitions already exists; no need to ask user again
                        }

                        var sb = new StringBuilder();

                        // The serial number is read back from Modules by unit type and serial.
                        // Every contender came from Modules, so First finds it.
                        var serialNumber = Modules.First(m => m.UnitType == contender.Item2 && m.SerialNumber == contender.Item3).SerialNumber;
                        // The serial number is the first line of the entry text, which the
                        // selection handling below depends on.
                        sb.AppendLine($"{serialNumber}");
                        VBoxApiChannelBase channel;

                        if (((RecordId)rsfModule.Item1[0]).IsStandardVBox())
                        {
                            channel = new StandardVBoxChannel(StandardChannels, rsfModule.Item2[i], 0);
                        }
                        else
                        {
                            channel = new VBoxApiChannel<VBoxApiModule>((RecordId)rsfModule.Item1[0], rsfModule.Item2[i], 0);
                        }

                        sb.Append("Ch " + (i + 1) + ": " + channel.GetDescription());
                        availableUnits.Add(sb.ToString());
                    }
                }

                // The dialog's heading and serial number come from the first contender only.
                var unitNotFound = new RcfUnitSelection
                {
                    UnitNotFoundDescription = contenders.First().Item1.GetDescription(contenders.First().Item2),
                    UnitNotFoundSerialNumber = contenders.First().Item3,
                    UnitsAvailableForSelection = availableUnits,
                    IsUnitSelection = false
                };

                var okSelected = (bool)unitNotFound.ShowDialog();

                if (okSelected && unitNotFound.SelectedUnit != null)
                {
                    // Splitting on newlines and dropping empty parts leaves the serial number
                    // written first, which is then parsed back to match a contender.
                    var serialNumber = unitNotFound.SelectedUnit.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).First();
                    var selectedContender = contenders.First(c => c.Item3 == int.Parse(serialNumber));
                    modulesToConfigure.Add(selectedContender.Item1, rsfModule);
                }
            });
        }

        /// <summary>
        /// Shows each possible setting as its serial number followed by its channel descriptions
        /// joined with commas, on the UI thread. The setting whose serial number matches the chosen
        /// entry is mapped to the single contender.
        /// </summary>
        private void LetUserSelectSettingsFromOneContender(
            (RecordId, ushort, int) contender,
            List<(byte[], List<byte[]>)> possibleSettings,
            Dictionary<RecordId, (byte[], List<byte[]>)> modulesToConfigure)
        {
            UiDispatcher.Invoke(() =>
            {
                var candiates = new List<string>();
                foreach (var possibleSetting in possibleSettings)
                {
                    var channelDescriptions = string.Empty;

                    foreach (var channelSetting in possibleSetting.Item2)
                    {
                        // Adds a comma separator only after the first description, so a record
                        // with channels X and Y reads "X, Y".
                        if (channelDescriptions.Length > 0)
                        {
                            channelDescriptions += ", " + FileRoutines.GetChannelDescriptionFromRsfChannel(contender.Item1, channelSetting);
                        }
                        else
                        {
                            channelDescriptions = FileRoutines.GetChannelDescriptionFromRsfChannel(contender.Item1, channelSetting);
                        }
                    }

                    candiates.Add($"{MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(possibleSetting.Item1)}" + Environment.NewLine + $"{channelDescriptions}" + Environment.NewLine);
                }

                var unitNotFound = new RcfUnitSelection
                {
                    UnitNotFoundDescription = contender.Item1.GetDescription(contender.Item2),
                    UnitNotFoundSerialNumber = contender.Item3,
                    UnitsAvailableForSelection = candiates,
                    IsUnitSelection = false
                };

                var okSelected = (bool)unitNotFound.ShowDialog();

                if (okSelected && unitNotFound.SelectedUnit != null)
                {
                    var serialNumber = unitNotFound.SelectedUnit.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).First();
                    // First throws if no setting has the parsed serial number. Because every entry
                    // was built from possibleSettings, the chosen entry always matches one.
                    modulesToConfigure.Add(contender.Item1, possibleSettings.First(i => MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(i.Item1) == int.Parse(serialNumber)));
                }
            });
        }

        /// <summary>
        /// Starts from the unapplied file settings reported by GetModuleInfo, then adds a line for
        /// each found external unit module that is neither a CAN hub module nor mapped in the
        /// dictionary.
        /// </summary>
        private void CheckAllModulesHaveBeenConfigured(List<(byte[], List<byte[]>)> rsfModules, Dictionary<RecordId, (byte[], List<byte[]>)> modulesToConfigure, ref string externalModuleInformation)
        {
            var moduleInfo = GetModuleInfo(rsfModules, modulesToConfigure);

            foreach (var module in Modules.Where(m => !m.NotFound && m.VbbId.IsExternalModule() && !IsCanHubModule(m.VbbId, m.UnitType, m.SerialNumber)))
            {
                // Modules whose unit type has high byte 100 are left out here too, so a hub is
                // never reported as not configured.
                if (!modulesToConfigure.ContainsKey(module.VbbId) && module.UnitType >> 8 != 100) // not a CAN hub
                {
                    moduleInfo.AppendLine(
                        string.Format(
                            Properties.BaseModulesResources.ModuleNotConfiguredFromRcfFile,
                            GetModuleDescription(module.VbbId, module.UnitType, module.SerialNumber),
                            module.SerialNumber));
                }
            }

            // The out text is written only when there is something to report; otherwise the
            // caller's value is left unchanged.
            if (moduleInfo.Length > 0)
            {
                externalModuleInformation = moduleInfo.ToString();
            }
        }

        /// <summary>
        /// Returns one line for each file record, other than unit type 100, that was not mapped and
        /// has at least one channel being logged.
        /// </summary>
        private StringBuilder GetModuleInfo(List<(byte[], List<byte[]>)> rsfModules, Dictionary<RecordId, (byte[], List<byte[]>)> modulesToConfigure)
        {
            var sb = new StringBuilder();
            foreach (var rsfSetting in rsfModules.Where(s =>
                       MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(s.Item1, false) != 100).ToList())       // no CAN hub in list
            {
                // ContainsValue compares the tuples item by item with default equality, which for
                // byte arrays means the same instance. This only matches because the dictionary
                // values were taken from this same list.
                if (!modulesToConfigure.ContainsValue(rsfSetting))
                {
                    var atLeastOneChannelIsBeingLogged = false;
                    foreach (var channelInfo in rsfSetting.Item2.Select(c => VBoxApiChannelBase.FromRsfSettingsObject((RecordId)rsfSetting.Item1[0], c, 0))
                               .Where(x => x.IsBeingLogged))
                    {
                        // The flag limits the output to one line per record, however many of its
                        // channels are logged.
                        if (!atLeastOneChannelIsBeingLogged)
                        {
                            sb.AppendLine(
                                string.Format(
                                    Properties.BaseModulesResources.RcfModuleSettingsNotAppled,
                                    GetModuleDescription(
                                        (RecordId)rsfSetting.Item1[0],
                                        MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(rsfSetting.Item1, true),
                                        MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(rsfSetting.Item1)),
                                    MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(rsfSetting.Item1)));

                            atLeastOneChannelIsBeingLogged = true;
                        }
                    }
                }
            }

            return sb;
        }

        /// <summary>
        /// When a CAN hub serial number is known, the internal CAN input record is labelled VCI 1.
        /// An external unit type 35 module whose serial number is the hub's, 99991 or 99992 is
        /// labelled as the internal CAN input with VCI 2. In all other cases the record's own
        /// description is used.
        /// </summary>
        private string GetModuleDescription(RecordId id, ushort unitType, int serialNumber)
        {
            var canHubSerialNumber = this.GetCanHubSerialNumber();
            if (canHubSerialNumber.HasValue)
            {
                if (id == RecordId.Arinc429StandardChannels)
                {
                    return id.GetDescription(unitType) + " - VCI 1";
                }

                if (id.IsExternalModule(unitType, 35)
                    && (serialNumber == canHubSerialNumber.Value || serialNumber == 99991 || serialNumber == 99992))
                {
                    return RecordId.Arinc429StandardChannels.GetDescription(0) + " - VCI 2";
                }
            }

            return id.GetDescription(unitType);
        }

        /// <summary>
        /// Tests the unit type read from the module info for exactly 100, not only its high byte.
        /// </summary>
        private bool IsCanHub(byte[] moduleInfo)
        {
            return MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(moduleInfo, false) == 100;
        }

        /// <summary>
        /// Gives false whenever no hub serial number is known.
        /// </summary>
        private bool IsCanHubModule(RecordId id, ushort unitType, int serialNumber)
        {
            var isCanHubModule = false;
            var canHubSerialNumber = this.GetCanHubSerialNumber();
            if (canHubSerialNumber.HasValue)
            {
                // Because && binds tighter than ||, the internal CAN input record counts as a hub
                // module whatever its serial number. An external unit type 35 module counts only
                // with a matching serial number.
                isCanHubModule = id == RecordId.Arinc429StandardChannels
                                 || id.IsExternalModule(unitType, 35)
                                 && (serialNumber == canHubSerialNumber.Value || serialNumber == 99991 || serialNumber == 99992);
            }

            return isCanHubModule;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the standard channels (speed, distance, event A & B, time and fix type)
        /// </summary>
        public override StandardVBoxChannels StandardChannels
        {
            // Created on first access and then reused.
            get { return this.standardChannels ?? (this.standardChannels = new StandardVBoxChannels(this)); }
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// Hardware code on version string
        /// </summary>
        private string HardwardCode
        {
            get
            {
                // First throws InvalidOperationException if no Information line starts with the
                // main board resource text.
                return Information.First(i => i.StartsWith(Resources.VBox4MainBoardInformation));
            }
        }


        /// <summary>
        /// Gets the A2D calibration settings
        /// </summary>
        public InternalAnalogueToDigitalCalibrationBase InternalAnalogueToDigitalCalibration
        {
            get
            {
                // Created once, on first access. The port flag and the hardware code are read only
                // at that moment.
                return
                    this.internalAnalogueToDigitalCalibration ??
                    (this.internalAnalogueToDigitalCalibration = new Vb3iv3InternalA2DCalibration(
                                                                     this.Port.IsInternalAnalogueToDigitalCalibrationEnabled(),
                                                                     this.Port, this.HardwardCode, 3924, 43));
            }
        }

        /// <summary>
        /// Gets or sets the modules that can be selected
        /// </summary>
        public override MelmevoCanModules CanModules
        {
            get { return null; }
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the list of standard Can Modules
        /// </summary>
        public override MelmevoCanModules CreateCanModules()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Destroys the Can modules
        /// </summary>
        public override void DestroyCanModules()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets Can module configuration
        /// </summary>
        /// <returns>CanModuleConfigurationDefinition</returns>
        public override CanModuleConfigurationDefinition[] GetCanModuleConfiguration()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used by VBox 4
        /// </summary>
        /// <param name="eepromData">Not used</param>
        /// <param name="canModuleCountAddress">Not used</param>
        /// <param name="canModulesSize">Not used</param>
        /// <param name="canModulesAddress">Not used</param>
        /// <param name="canModuleConfigurationSize">Not used</param>
        /// <param name="canModuleConfigurationAddress">Not used</param>
        public override void GetCanModuleEepromInformation(out byte[] eepromData, out int canModuleCountAddress, out int canModulesSize, out int canModulesAddress, out int canModuleConfigurationSize, out int canModuleConfigurationAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Log Telem Eeprom Information
        /// </summary>
        public override List<Tuple<uint, uint, uint, uint>> GetLogTelemEepromInformation()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets or sets Module summary for RCF
        /// </summary>
        public Summary ExternalModuleSummary
        {
            get
            {
                // Created on first access with the modules resource title, empty text and a null
                // third argument.
                return this.externalModuleSummary
                       ?? (this.externalModuleSummary = new Summary(
                                 Properties.BaseModulesResources.Modules,
                                 string.Empty,
                                 null));
            }

            private set { this.externalModuleSummary = value; }
        }

        /// <summary>
        /// Gets or Sets a value indicating whether the module is searching for modules
        /// </summary>
        public bool IsUpdatingModuleInformation
        {
            get
            {
                return this.isUpdatingModuleInformation;
            }

            set
            {
                // Notifies on the UI thread, and only when the value actually changes.
                if (value != this.isUpdatingModuleInformation)
                {
                    this.isUpdatingModuleInformation = value;
                    this.RaisePropertyChangedOnUI("IsUpdatingModuleInformation");
                }
            }
        }

        /// <summary>
        /// Gets the maximum number of channels pairs that can be sent to the DSP-03, either through
        /// the internal analog inputs or over CAN-Bus.
        /// </summary>
        public int MaximumNumberOfChannelPairsThatCanBeSentToDsp03
        {
            get
            {
                // Doubles the limit from 16 to 32 channel pairs when a CAN hub serial number is
                // known.
                return this.GetCanHubSerialNumber().HasValue ? 32 : 16;
            }
        }

        /// <summary>
        /// Gets the modules in the VBox
        /// </summary>
        public ObservableCollection<IVBoxApiModule> Modules
        {
            get { return this.modules; }
        }

        /// <summary>
        /// Gets whether any live data has been updated
        /// </summary>
        public bool LiveDataUpdated { get; }

        /// <summary>
        /// Gets or sets the number of channel pairs being sent over CAN
        /// </summary>
        public int NumberOfChannelPairsBeingSentToDsp03
        {
            get { return this.numberOfChannelPairsBeingSentToDsp03; }

            private set
            {
                if (value != this.numberOfChannelPairsBeingSentToDsp03)
                {
                    this.numberOfChannelPairsBeingSentToDsp03 = value;

                    // Shows the limit message whenever a new value reaches or passes the maximum.
                    // Without a hub, a change to 16 or to 17 each shows it.
                    if (value >= this.MaximumNumberOfChannelPairsThatCanBeSentToDsp03)
                    {
                        Messenger.Default.Send(
                            DisplayInformationMessage.Create(
                                MessageBoxImage.Information,
                                Properties.BaseModulesResources.Information,
                                Properties.BaseModulesResources.SendToMfdChannelLimitReached,
                                MessageBoxButton.OK),
                            typeof(MelmevoModuleUIAttribute));
                    }

                    this.RaisePropertyChanged(nameof(this.NumberOfChannelPairsBeingSentToDsp03));
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of paired channels being sent to CAN
        /// </summary>
        public int NumberOfChannelsBeingSentToDsp03
        {
            get { return this.numberOfChannelsBeingSentToDsp03; }

            private set
            {
                if (value != this.numberOfChannelsBeingSentToDsp03)
                {
                    this.numberOfChannelsBeingSentToDsp03 = value;
                    this.RaisePropertyChanged(nameof(this.NumberOfChannelsBeingSentToDsp03));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the number of channels being sent to the DSP-03
        /// </summary>
        private void UpdateNumberOfChannelsBeingSentToDsp03()
        {
            // Counts CAN input channels one each and paired channels of other modules two each.
            // For example, 3 CAN channels plus 2 pairs being sent give 3 + 4 = 7. A null Modules
            // or a null channel list counts as 0.
            int NumberOfCan02ChannelsBeingSentToDsp03() =>
                this.Modules?.Where(m => m.VbbId.IsInternalCanInput() || m.VbbId.IsExternalCan02(m.UnitType))
                           .Sum(m => m.Channels?.Sum(c => c.IsBeingSentOverCan ? 1 : 0) ?? 0) ?? 0;

            int NumberOfNonCan02ChannelsBeingSentToDsp03() =>
                this.Modules?.Where(m => !m.VbbId.IsInternalCanInput() && !m.VbbId.IsExternalCan02(m.UnitType))
                           .Sum(m => m.PairedChannels?.Sum(pc => pc.IsBeingSentOverCan ? 2 : 0) ?? 0) ?? 0;

            // The setter notifies only when the total differs from the stored value.
            this.NumberOfChannelsBeingSentToDsp03 =
                NumberOfCan02ChannelsBeingSentToDsp03() + NumberOfNonCan02ChannelsBeingSentToDsp03();
        }

        #endregion
    }

    #endregion
}
